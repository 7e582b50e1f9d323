/*
 * Tracks a three-slot window over pages 0 to ItemCount-1 for a swipe pager driven by a
 * UIScrollable. While the scroller moves, NotifyEvent rebuilds the slots around the rounded scroll
 * position; once it stops, ItemOffset is eased back to 1 on each repaint. ItemOffset is the
 * position within the window, where 1 means the middle slot is centred. SetTarget jumps to a page,
 * shifting the slots so that an item already shown keeps its place.
 */
using System;
using System.Linq;
using UnityEngine;

public class UISwipeyPanel : UISwipeyPanel<object>
{
}

public class UISwipeyPanel<TagType>
{
    public class Item
    {
        public int Index;
        public TagType Tag;
        public override string ToString()
        {
            return Index.ToString();
        }
    }
    /// <summary>
    /// Slots hold the previous, current and next page; a slot is null when that page is out of
    /// range.
    /// </summary>
    readonly Item[] items = new Item[3];
    UIScrollable scroller;

    public float ItemOffset = 1;
    public int ItemCount = 1;

    public UISwipeyPanel()
    {
        scroller = new UIScrollable();
        scroller.IsRounded = true;
    }
    public Item[] Items
    {
        get { return items; }
    }
    public float Separation
    {
        get { return scroller.Separation; }
        set { scroller.Separation = value; }
    }
    public bool IsScrolling
    {
        get { return scroller.IsScrolling || scroller.ScrollN != scroller.TargetScrollN; }
    }
    public bool StableState
    {
        get { return ItemOffset == 1; }
    }
    public int TargetIndex
    {
        get { return Mathf.RoundToInt(scroller.TargetScrollN); }
    }
    public float TargetLerp
    {
        // Falls from 1 toward 0 as the middle page moves off centre: ItemOffset 1.3 gives 0.7.
        get { return items[1] != null && items[1].Index == TargetIndex ? 1f - Mathf.Abs(1f - ItemOffset) : 0f; }
    }
    public float SmoothIndex
    {
        get
        {
            var item1 = items[1] != null ? items[1].Index : 0;
            if (ItemOffset < 1 && items[0] != null)
            {
                // With pages 2, 3, 4 and ItemOffset 0.75 this gives 2.75; above 1, offset 1.3
                // gives Lerp(4, 3, 0.7) = 3.3.
                return Mathf.Lerp(items[0].Index, item1, ItemOffset);
            }
            else if (ItemOffset > 1 && items[2] != null)
            {
                return Mathf.Lerp(items[2].Index, item1, 2f - ItemOffset);
            }
            else
            {
                return item1;
            }
        }
    }
    public void NotifyEvent(Rect space, bool enableInput)
    {
        bool wasScrolling = IsScrolling;
        scroller.NotifyEvent(space, ItemCount - 1, enableInput);
        if (IsScrolling || wasScrolling)
        {
            var curItem = Mathf.RoundToInt(scroller.ScrollN);
            SetIndex(ref items[0], curItem - 1);
            SetIndex(ref items[1], curItem);
            SetIndex(ref items[2], curItem + 1);
            // Scroll position 3.3 gives curItem 3 and ItemOffset 1.3.
            ItemOffset = scroller.ScrollN - curItem + 1;
        }
        else if (Event.current.type == EventType.Repaint)
        {
            var diff = ItemOffset - 1f;
            var shiftVal = Mathf.Clamp01(Mathf.Abs(diff));
            // Maps the distance from the centre onto a half-cosine angle, eases the angle toward 0
            // and maps it back; with no easing, 0.5 maps to angle 0.5 and back to 0.5.
            var shiftAngle = Mathf.Acos(1f - shiftVal * 2f) / Mathf.PI;
            shiftAngle = Easing.PowerOut(shiftAngle, 0, 1.5f, Time.deltaTime * 5);
            ItemOffset = 1f + Mathf.Sign(diff) * (0.5f - 0.5f * Mathf.Cos(shiftAngle * Mathf.PI));
            if (float.IsNaN(ItemOffset)) ItemOffset = 1;
        }
    }

    void SetIndex(ref Item item, int index)
    {
        if (index >= 0 && index < ItemCount)
        {
            // An Item whose index is unchanged is kept, so its Tag survives; a new index gets a
            // fresh Item with no Tag.
            if (item == null || item.Index != index)
            {
                item = new Item();
                item.Index = index;
            }
        }
        else
        {
            RemoveIndex(ref item);
        }
    }

    void RemoveIndex(ref Item item)
    {
        item = null;
    }
    void OffsetList(int index)
    {
        // ItemOffset moves by the same amount the slots shift, so the shown position stays put.
        ItemOffset -= index;
        ShiftElement(items, index);
    }

    public void SetTarget(int targetId)
    {
        scroller.ScrollN = targetId;
        scroller.TargetScrollN = targetId;

        for (int i = 0; i < items.Length; i++)
        {
            var item = items[i];
            if (item != null && item.Index == targetId)
            {
                // Centres the target: with pages 2, 3, 4 and target 4, the window becomes 3, 4,
                // empty.
                OffsetList(i - 1);
                break;
            }
        }
        if (items[1] == null)
        {
            SetIndex(ref items[1], targetId);
            RemoveIndex(ref items[0]);
            RemoveIndex(ref items[2]);
            ItemOffset = 1f;
        }
        else if (targetId != items[1].Index)
        {
            // When the target is not shown, the current page moves one slot aside and the target
            // takes the middle, so the jump appears as a one-page step.
            OffsetList(targetId < items[1].Index ? -1 : 1);
            SetIndex(ref items[1], targetId);
        }
    }

    void OutputList()
    {
        Debug.Log(items.Select(i => string.Empty + i).Aggregate((i1, i2) => i1 + ", " + i2));
    }

    public static void ShiftElement<T>(T[] array, int shift)
    {
        if (shift == 0)
        {
            return;
        }
        else if (Mathf.Abs(shift) >= array.Length)
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = default(T);
            }
        }
        else if (shift < 0)
        {
            // Negative shifts move elements toward higher indices: [a, b, c] shifted by -1 becomes
            // [empty, a, b].
            Array.Copy(array, 0, array, -shift, array.Length + shift);
            for (int i = 0; i < -shift; i++)
            {
                array[i] = default(T);
            }
        }
        else
        {
            Array.Copy(array, shift, array, 0, array.Length - shift);
            for (int i = array.Length - shift; i < array.Length; i++)
            {
                array[i] = default(T);
            }
        }
    }
}
