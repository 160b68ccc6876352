// Stand-in for Unity (UnityEngine): TextAsset, text or bytes held in memory (Resources builds them from files). Unity is not on these machines; see README.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset()
            : this("")
        {
        }

        public TextAsset(string text)
        {
            data = Encoding.UTF8.GetBytes(text ?? "");
        }

        public TextAsset(byte[] bytes)
        {
            data = bytes ?? new byte[0];
        }

        public string text => Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
        public byte[] bytes => data;

        public override string ToString() => text;
    }
}
