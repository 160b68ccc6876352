/*
 * Shows short pooled text at a board position that rises or sinks, grows and fades, then returns
 * itself to the pool. The static ShowText and ShowMoneyText entry points take a pooled instance
 * parented to the game board and colour it by Type. They then start the tween and place the
 * object. The localized overloads pass the filled string on to the plain ones.
 */
using System;
using DG.Tweening;
using Game.Context;
using Pool;
using TMPro;
using UnityEngine;

using Utils;

namespace Game.Board
{
    public class ScrollText : PooledObject
    {
        public TextMeshPro Text;

        private Vector3 initialScale;
        private Vector3 initialLocalPosition;


        private void Awake()
        {
            // The prefab's scale plus 5 on each axis becomes the base size that every animation
            // starts from and returns to.
            initialScale = Text.transform.localScale + Vector3.one * 5;
            initialLocalPosition = Text.transform.localPosition;
            Text.transform.localScale = initialScale;
        }

        public enum Type
        {
            Default,
            Alert,
            Warning,
            Positive
        }

        public static void ShowText(Utils.CachedLocalizedString textToShow, Vector2 position, Type type = Type.Default, bool showUpwards = true)
        {
            textToShow.FillLocalizedStringOnce(s =>
            {
                ShowText(s, position, type, showUpwards);
            });
        }

        public static void ShowText(Utils.CachedLocalizedString textToShow, Vector3 position, Type type = Type.Default, bool showUpwards = true)
        {
            textToShow.FillLocalizedStringOnce(s =>
            {
                ShowText(s, position, type, showUpwards);
            });
        }

        public static ScrollText ShowText(string text, Vector3 position, Type type = Type.Default, bool showUpwards = true, int scale = 7)
        {
            var scrollText = CreateScrollText(type);
            scrollText.PlayTextAnimation(text, showUpwards ? Vector3.up : Vector3.down, scale);
            // This overload treats position as local coordinates already, whereas the Vector2
            // overloads scale grid coordinates through GameBoard.ScalePoint.
            scrollText.transform.localPosition = position;
            return scrollText;
        }

        public static ScrollText ShowText(string text, Vector2 position, Type type = Type.Default, bool showUpwards = true)
        {
            var scrollText = CreateScrollText(type);
            scrollText.PlayTextAnimation(text, showUpwards ? Vector3.up : Vector3.down);
            scrollText.transform.localPosition = GameBoard.ScalePoint(position);
            return scrollText;
        }

        public static ScrollText ShowMoneyText(string text, Vector2 position, Type type = Type.Default)
        {
            var scrollText = CreateScrollText(type);
            scrollText.transform.localPosition = GameBoard.ScalePoint(position) + Vector3.up * 78.61f;
            scrollText.PlayTextAnimation(text, Vector3.up);
            return scrollText;
        }

        private static ScrollText CreateScrollText(Type type = Type.Default)
        {
            var scrollText = Ctx.Deps.UI.ScrollText.GetPooledInstance<ScrollText>(Ctx.Deps.GameBoard.Transform);
            var colors = Ctx.Deps.Colors;
            if (colors != null) //missing in menu
            {
                // Alert and Warning share UiOrange; when Colors is null, the instance keeps
                // whatever colour it had before.
                switch (type)
                {
                    case Type.Alert:
                        scrollText.Text.color = colors.UiOrange;
                        break;
                    case Type.Warning:
                        scrollText.Text.color = colors.UiOrange;
                        break;
                    case Type.Positive:
                        scrollText.Text.color = colors.UiGreen;
                        break;
                    default:
                        scrollText.Text.color = colors.DefaultColor;
                        break;
                }
            }

            return scrollText;
        }

        private void PlayTextAnimation(string text, Vector3 direction, int scale = 7)
        {
            Text.text = text;
            
            // Upward text travels 150 units up from its current local y and fades over 2.5 s.
            // Downward text first drops to y = -25, travels 100 units to -125 and fades over 2.2
            // s. Both fades wait 0.5 s before starting.
            var offset = direction == Vector3.up ? 150 : 100;
            var time = direction == Vector3.up ? 2.5f : 2.2f;
            
            if (direction == Vector3.down)
            {
                Text.transform.localPosition = Vector3.down * 25;
            }
            // The zero-length scale tween snaps back to initialScale. The growth target is the
            // scale at build time plus scale on each axis.
            Sequence playSequence = DOTween.Sequence()
                .Join(Text.transform.DOScale(initialScale, 0f))
                .Join(Text.transform.DOLocalMoveY(Text.transform.localPosition.y + direction.y * offset, 2.5f)
                    .SetEase(Ease.InOutSine))
                .Join(Text.transform.DOScale(Text.transform.localScale + Vector3.one * scale, 2.5f))
                .Join(Text.DOFade(0, time).SetDelay(.5f).SetEase(Ease.OutSine, 10))
                .SetAutoKill(true)
                .OnComplete(() =>
                {
                    // Position and scale are restored before ReturnToPool, so the next use starts
                    // from the Awake values, including after a downward run that moved the text.
                    Text.transform.localPosition = initialLocalPosition;
                    Text.transform.localScale = initialScale;
                    ReturnToPool();
                });
            
            playSequence.Play();
        }
    }
}
