/*
 * Shows the mod.io terms of use, lets the player pick a Steam, GOG or email sign-in mode, and
 * reports the result through the callback given to Show. Show stores the callback, resets to Steam
 * mode and builds a clickable list of the required links. It keeps their URLs in urls in the same
 * order, so the index of a clicked link maps to its URL. In email mode the player must request a
 * code through the mod.io SDK before the OK button appears. YesClicked then hands the email and
 * code to the callback and clears it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Game.Context;
using ModIO;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;

namespace Game.Hud.Modals
{
    public class ModIoTerms : AbstractModal, IPointerClickHandler
    {
        /// <summary>
        /// Text for the user to agree to
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI termsText;

        /// <summary>
        /// Links that might be embedded in the agreement text
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI links;

        [SerializeField]
        private ToggleButton steamButton;

        [SerializeField]
        private ToggleButton gogButton;

        [SerializeField]
        private ToggleButton emailButton;

        [SerializeField]
        private CustomInputField emailField;

        [SerializeField]
        private CustomInputField codeField;

        [SerializeField]
        private CustomButton SendButton;

        [SerializeField]
        private GameObject SendLoader;

        [SerializeField]
        private GameObject CodeHint;

        [SerializeField]
        private CustomButton okButton;

        [SerializeField]
        private TextMeshProUGUI emailPlaceholder;

        [SerializeField]
        private GameObject terms;

        [SerializeField]
        private GameObject termsLinks;

        [SerializeField]
        private CachedLocalizedString LsEmailOptional;

        [SerializeField]
        private CachedLocalizedString LsEmail;

        [SerializeField]
        private CachedLocalizedString lsOk;

        [SerializeField]
        private CachedLocalizedString lsError;

        /// <summary>
        /// Urls matching the clickable links in the links
        /// </summary>
        private readonly List<string> urls = new();

        /// <summary>
        /// Callback to inform the mod.io SDK how we responded
        /// </summary>
        private Action<string, string> callback;

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Show the dialog with the users terms to agree to
        /// </summary>
        /// <param name="termsOfUse"></param>
        /// <param name="callback"></param>
        public void Show(TermsOfUse termsOfUse, Action<string, string> callback)
        {
            // Kept until YesClicked or NoClicked clears it; only YesClicked ever invokes it.
            this.callback = callback;
            // The GOG option is always hidden here, and every Show starts in Steam mode, which
            // also resets the code controls through ResetCode.
            gogButton.gameObject.SetActive(false);
            SteamClicked();

            termsText.text = termsOfUse.termsOfUse;
            System.Text.StringBuilder stringBuilder = new();
            // urls is rebuilt in step with the link tags below: the n-th required link becomes
            // both the n-th link in the text and urls[n]. Links not marked required are left out
            // of both. For example, links [A required, B, C required] give urls [A.url, C.url].
            urls.Clear();
            foreach (var link in termsOfUse.links)
            {
                if (link.required)
                {
                    urls.Add(link.url);
                    stringBuilder.AppendLine($"<link={link.name}>{link.name}</link>");
                }
            }

            links.text = stringBuilder.ToString();


            Show();
        }

        public void YesClicked()
        {
            Hide();

            // The code is passed only in email mode, and the second argument is null in Steam or
            // GOG mode. The email field text is passed in every mode and may be empty.
            callback(emailField.InputField.text, emailButton.IsOn ? codeField.InputField.text : null);
            callback = null;
        }

        public void NoClicked()
        {
            // Declining hides the dialog and drops the callback without calling it.
            Hide();
            callback = null;
        }

        /// <summary>
        /// Find the correct url for the link clicked and open it in a browser
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerClick(PointerEventData eventData)
        {
            // FindIntersectingLink returns the index of the link under the pointer in the links
            // text, or -1 when there is none. That index lines up with urls because Show added
            // both in the same order.
            int index = TMP_TextUtilities.FindIntersectingLink(links, eventData.position, null);
            if (index == -1 || index >= urls.Count)
            {
                return;
            }

            Ctx.Deps.SocialLinks.OpenUrl(urls[index]);
        }

        /// <summary>
        /// Ask the mod.io SDK to send a code to the users email
        /// </summary>
        public void SendClicked()
        {
            // The Send button is swapped for a loader while the request runs, and GetCode swaps
            // them back whatever the result.
            SendButton.gameObject.SetActive(false);
            SendLoader.SetActive(true);
            // The Task is wrapped through AsIEnumerator so it can be started with StartCoroutine
            // on this component.
            StartCoroutine(GetCode().AsIEnumerator());
        }

        private async Task GetCode()
        {
            var result = await ModIOUnityAsync.RequestAuthenticationEmail(emailField.InputField.text);
            // On success the code hint, code field and OK button are revealed, so in email mode OK
            // becomes available only after a code was sent. On failure only a log line is written,
            // and the player can press Send again.
            if (result.Succeeded())
            {
                SendButton.gameObject.SetActive(true);
                SendLoader.SetActive(false);
                CodeHint.SetActive(true);
                codeField.gameObject.SetActive(true);
                okButton.gameObject.SetActiveWithCheck(true);
            }
            else
            {
                SendButton.gameObject.SetActive(true);
                SendLoader.SetActive(false);
                Debug.Log("Mod.io: Failed to request code");
            }
        }

        /// <summary>
        /// Hides the code controls and shows OK, the terms and their links again; EmailClicked
        /// overrides part of this right after calling it.
        /// </summary>
        private void ResetCode()
        {
            SendButton.gameObject.SetActive(false);
            SendLoader.SetActive(false);
            CodeHint.SetActive(false);
            codeField.gameObject.SetActive(false);
            okButton.gameObject.SetActiveWithCheck(true);
            terms.SetActiveWithCheck(true);
            termsLinks.SetActiveWithCheck(true);
        }

        public void EmailClicked()
        {
            emailPlaceholder.text = LsEmail.GetLocalizedString();
            // Each of the three mode handlers leaves exactly one of the three toggles on.
            emailButton.SetIsOnWithoutNotify(true);
            gogButton.SetIsOnWithoutNotify(false);
            steamButton.SetIsOnWithoutNotify(false);
            ResetCode();
            // Email mode hides OK, the terms and their links and shows Send instead. Only a
            // successful GetCode brings OK back, and the terms stay hidden.
            okButton.gameObject.SetActiveWithCheck(false);
            SendButton.gameObject.SetActive(true);
            terms.SetActiveWithCheck(false);
            termsLinks.SetActiveWithCheck(false);
        }

        public void SteamClicked()
        {
            // In Steam and GOG mode the email field's placeholder marks the email as optional.
            emailPlaceholder.text = LsEmailOptional.GetLocalizedString();
            emailButton.SetIsOnWithoutNotify(false);
            gogButton.SetIsOnWithoutNotify(false);
            steamButton.SetIsOnWithoutNotify(true);
            ResetCode();
        }


        public void GogClicked()
        {
            emailPlaceholder.text = LsEmailOptional.GetLocalizedString();
            emailButton.SetIsOnWithoutNotify(false);
            gogButton.SetIsOnWithoutNotify(true);
            steamButton.SetIsOnWithoutNotify(false);
            ResetCode();
        }
    }
}
