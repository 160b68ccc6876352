/*
 * Scroll helpers for ScrollRect. The edge methods set one normalized axis and keep the other.
 * ScrollToItem finds the target's center and the mask's center through GetWidgetWorldPoint and
 * converts both into the scroll rect's local space with GetWorldPointInWidget. It turns their
 * offset into a normalized delta and moves the view by it, either at once or as a DOTween tween.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public static class ScrollRectExtensions
{
    /// <summary>
    /// In ScrollRect's normalized position, y = 1 is the top and y = 0 the bottom, while x = 0 is
    /// the left and x = 1 the right.
    /// </summary>
    public static void ScrollToTop(this ScrollRect scrollRect)
    {
        scrollRect.normalizedPosition = new Vector2(scrollRect.normalizedPosition.x, 1f);
    }

    public static void ScrollToBottom(this ScrollRect scrollRect)
    {
        scrollRect.normalizedPosition = new Vector2(scrollRect.normalizedPosition.x, 0f);
    }

    public static void ScrollToLeft(this ScrollRect scrollRect)
    {
        scrollRect.normalizedPosition = new Vector2(0f, scrollRect.normalizedPosition.y);
    }

    public static void ScrollToRight(this ScrollRect scrollRect)
    {
        scrollRect.normalizedPosition = new Vector2(1f, scrollRect.normalizedPosition.y);
    }

    public static IEnumerator ScrollToBottomNextFrame(this ScrollRect scrollRect)
    {
        // Waits for the end of two consecutive frames before scrolling to the bottom, so the
        // caller must run it with StartCoroutine.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        scrollRect.ScrollToBottom();
    }

    public static void ScrollToItem(
        this ScrollRect scrollRect, 
        RectTransform content, 
        RectTransform target, 
        float scrollDuration = 0
    )
    {
        var scrollTransform = scrollRect.RectTransform();
        // Precondition: a Mask or a RectMask2D must be found by GetComponentInChildren, which also
        // checks the scroll rect's own GameObject, and Mask is preferred when both exist.
        var mask = scrollRect.GetComponentInChildren<Mask>();
        var maskRectTransform = mask != null
            ? mask.RectTransform()
            : scrollRect.GetComponentInChildren<RectMask2D>().RectTransform();

        // Calculate distances from selected Widget to Mask bounds
        var selectedWidgetTargetedPoint = GetWorldPointInWidget(scrollTransform, GetWidgetWorldPoint(target));
        var deltaPosition = GetWorldPointInWidget(scrollTransform, GetWidgetWorldPoint(maskRectTransform)) - selectedWidgetTargetedPoint;
        // Z is dropped so depth differences between the two centers do not leak into the 2D scroll
        // delta.
        deltaPosition.z = 0;

        // Discard non scrollable directions
        if (!scrollRect.horizontal)
        {
            deltaPosition.x = 0;
        }
        
        if (!scrollRect.vertical)
        {
            deltaPosition.y = 0;
        }

        // Calculate normalized position
        // We normalize based on the available display scrolling space. (size of content - size of viewport)
        var normalizedDistance = new Vector2(deltaPosition.x / (content.rect.size.x - scrollTransform.rect.size.x), deltaPosition.y / (content.rect.size.y - scrollTransform.rect.size.y));

        // Subtracting moves the view toward the target: a target below the mask center gives a
        // positive delta.y, which lowers normalized y and so scrolls down.
        var newNormalizedPosition = scrollRect.normalizedPosition - normalizedDistance;
        // Only Unrestricted may leave the 0..1 range, so Elastic and Clamped targets are clamped
        // to the content edges.
        if (scrollRect.movementType != ScrollRect.MovementType.Unrestricted)
        {
            newNormalizedPosition.x = Mathf.Clamp01(newNormalizedPosition.x);
            newNormalizedPosition.y = Mathf.Clamp01(newNormalizedPosition.y);
        }

        // A duration of zero or less skips the tween and sets the position directly.
        if (scrollDuration > 0)
        {
            scrollRect.DONormalizedPos(newNormalizedPosition, scrollDuration)
                .SetEase(Ease.InOutSine)
                .Play();
        }
        else
        {
            scrollRect.normalizedPosition = newNormalizedPosition;
        }
    }

    // Get's world position of the target focal point within RectTransform
    private static Vector3 GetWidgetWorldPoint(RectTransform target) 
    {
        //pivot position + item size has to be included
        var pivotOffset = new Vector3(
            (0.5f - target.pivot.x) * target.rect.size.x,
            (0.5f - target.pivot.y) * target.rect.size.y,
            0f);

        var localPosition = target.localPosition + pivotOffset;

        // localPosition is expressed in the parent's space, so the parent converts it to world
        // space, which requires a parent to exist.
        return target.parent.TransformPoint(localPosition);
    }

    private static Vector3 GetWorldPointInWidget(RectTransform target, Vector3 worldPoint) {
        return target.InverseTransformPoint(worldPoint);
    }
}
