/*
 * Keeps a vertical ScrollRect of items in step with an ordered item list, tracks one selected item
 * and scrolls so it can be seen. Items become children of the scroll content, kept in name order
 * when sorted, and each list index is taken as its row, with every row the height of the first
 * child. Select sets the scroll at once, or a frame later through a coroutine on the
 * CoroutineManager singleton when centring. Awake must run before the list members are used, since
 * it creates the item list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollableList<T> : MonoBehaviour where T : ScrollableList<T>.IListItem
{
    public interface IListItem
    {
        string Name { get; }
        void Select(bool triggerCallback = false);
        void Deselect();
    }

    ScrollRect m_scrollRect;
    List<T> m_items;
    T m_selectedItem;
    public T SelectedItem { get { return m_selectedItem; } }
    public int SelectedIndex { get { return m_items.IndexOf(m_selectedItem); } }
    public int ItemCount { get { return m_items.Count; } }
    public ScrollRect ScrollRect
    {
        get
        {
            if (m_scrollRect == null)
                m_scrollRect = GetComponent<ScrollRect>();
            return m_scrollRect;
        }
    }

    public void Awake()
    {
        m_scrollRect = GetComponent<ScrollRect>();
        m_items = new List<T>(64);
    }

    /// <summary>
    /// When the selection is not in the list, SelectedIndex is -1 and item 0 is picked; at the last
    /// item it returns false and changes nothing.
    /// </summary>
    public bool SelectNextItem()
    {
        if (ItemCount == 0)
            return false;

        int index = Mathf.Min(SelectedIndex + 1, m_items.Count - 1);
        if (index == SelectedIndex)
            return false;

        Deselect(m_selectedItem);
        Select(m_items[index], false, false);
        return true;
    }

    /// <summary>
    /// At item 0 it returns false; when the selection is not in the list, -1 clamps to 0 and item 0
    /// is picked.
    /// </summary>
    public bool SelectPreviousItem()
    {
        if (ItemCount == 0)
            return false;

        int index = Mathf.Max(SelectedIndex - 1, 0);
        if (index == SelectedIndex)
            return false;

        Deselect(m_selectedItem);
        Select(m_items[index], false, false);
        return true;
    }

    /// <summary>
    /// The earlier selection is not deselected here; the caller does that, as the next and previous
    /// methods do.
    /// </summary>
    public void Select(T item, bool triggerCallback = false, bool ensureCentred = true, bool ensureVisible = true)
    {
        if (item == null)
            return;

        item.Select(triggerCallback);

        // Find the position of the selected item relative to the scroll rect viewport
        m_selectedItem = item;
        // Rows are all taken to be as tall as the first content child, so the content needs at
        // least one child; itemsInView counts whole rows, e.g. a 500-high viewport with 120-high
        // rows gives 4.
        var itemTransform = m_scrollRect.content.transform.GetChild(0) as RectTransform;
        float itemHeight = itemTransform.rect.height;
        float rectHeight = m_scrollRect.viewport.rect.height;
        float itemsInView = Mathf.Floor(rectHeight / itemHeight);
        int itemIndex = m_items.IndexOf(item);
        // Rows that lie beyond one full view, e.g. 10 items with 4 in view gives 6.
        float scrollValueRange = m_items.Count - itemsInView;

        // Set normalised scroll position
        float normalisedScrollPosition = 0f;
        bool triggersUpdate = false;

        {
            // Centring item 5 of 10 with 4 in view gives (1 + 5 - 2) / 6 ≈ 0.67 from the top,
            // applied later as 1 - 0.67 because verticalNormalizedPosition counts from the bottom.
            if (ensureCentred)
            {
                // Item in view : remap [0, itemsInview] to [normalisedScrollPosition, normalisedScrollPosition + itemsInView].
                normalisedScrollPosition = Mathf.Clamp01((1 + itemIndex - itemsInView / 2f) / scrollValueRange);
                triggersUpdate = true;
            }
            else if (ensureVisible)
            {
                // Find current scroll indices in view
                var currentScroll = m_scrollRect.content.anchoredPosition.y / itemHeight;
                // Content y over row height is the top row shown, e.g. y 240 with rows of 120
                // shows rows 2 to 5 when 4 fit.
                float minItemInViewIndex = currentScroll;
                float maxItemInViewIndex = currentScroll + itemsInView - 1f;
                // An item above the view goes to the top row, e.g. item 1 of 10 with 4 in view
                // gives 1 - 1/6 ≈ 0.83; one below goes to the bottom row, e.g. item 8 gives 1 -
                // 5/6 ≈ 0.17. Both are set at once, not through the coroutine.
                if (itemIndex < minItemInViewIndex)
                {
                    normalisedScrollPosition = 1f - itemIndex / scrollValueRange;
                    m_scrollRect.verticalNormalizedPosition = normalisedScrollPosition;
                }
                else if (itemIndex > maxItemInViewIndex)
                {
                    normalisedScrollPosition = 1f - Mathf.Clamp01((1 + itemIndex - itemsInView) / scrollValueRange);
                    m_scrollRect.verticalNormalizedPosition = normalisedScrollPosition;
                }
            }
        }

        if (triggersUpdate)
        {
            Singleton<CoroutineManager>.Instance.StartCoroutine(SetVerticalPosition(1f - normalisedScrollPosition));
        }
    }

    IEnumerator SetVerticalPosition(float verticalPosition)
    {
        // force update to set vertical position correctly in the same frame as the layout updates
        Canvas.ForceUpdateCanvases();
        yield return null;
        m_scrollRect.verticalNormalizedPosition = verticalPosition;
        Canvas.ForceUpdateCanvases();
    }

    public void Deselect(T item)
    {
        if (item == null)
            return;
        item.Deselect();
        // The casts make this a reference comparison, since T has no class constraint and cannot
        // use == by itself.
        if ((object)m_selectedItem == (object)item)
            m_selectedItem = default(T);
    }

    /// <summary>
    /// With sort, the item goes before the first existing item whose name OrdinalStringComparer
    /// ranks equal or greater, and its object takes the same sibling index, so equal names put the
    /// newest first. Otherwise it is appended, and SetParent has already left its object as the
    /// last child.
    /// </summary>
    public void AddItem(GameObject itemObject, T item, bool sort=true)
    {
        // Parent to the content
        itemObject.transform.SetParent(m_scrollRect.content, false);

        bool added = false;
        if (sort)
        {
            // Alphabetical order
            for (int i = 0; i < m_items.Count; i++)
            {
                if (OrdinalStringComparer.Compare(m_items[i].Name, item.Name, true) >= 0)
                {
                    itemObject.transform.SetSiblingIndex(i);
                    m_items.Insert(i, item);
                    added = true;
                    break;
                }
            }
        }
        if (!added)
            m_items.Add(item);
    }

    public void RemoveItem(GameObject itemObject, T item)
    {
        // Scrolls back to the top afterwards, whichever item was removed.
        m_items.Remove(item);
        if ((object)m_selectedItem == (object)item)
            m_selectedItem = default(T);
        itemObject.DestroySafe();
        Singleton<CoroutineManager>.Instance.StartCoroutine(SetVerticalPosition(1f));
    }

    public void DestroyAllItems()
    {
        var contentObject = m_scrollRect.content;
        for (int i = 0; i < contentObject.childCount; i++)
        {
            contentObject.GetChild(i).gameObject.DestroySafe();
        }
        // Every child of the content is destroyed, including any that were not added through
        // AddItem.
        m_items.Clear();
        m_selectedItem = default(T);
    }

    public bool HasItem(string name)
    {
        foreach (var item in m_items)
        {
            if (item.Name == name)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Counts up from 1 until the prefix, a space and the number name no item, and returns only the
    /// part after the prefix, e.g. with "Level 1" and "Level 2" taken, "Level" gives " 3". Each try
    /// scans all items, and names match case-sensitively.
    /// </summary>
    public string FindUniqueItemSuffix(string prefix)
    {
        // Finds a unique suffix: i.e. "Level X", can be anything number
        int i = 1; // Start with one, assume this natural index is the users choice
        string result = "";
        while (true)
        {
            result = prefix + " " + i.ToString();
            if (HasItem(result))
            {
                i++;
                continue;
            }
            else
            {
                return " " + i.ToString();
            }
        }
    }

    public string FindUniqueItemName(string prefix)
    {
        // Finds a unique suffix: i.e. "Level X" is not already used.
        return prefix + FindUniqueItemSuffix(prefix);
    }

    /// <summary>
    /// Returns the first match in list order, or default(T) when none matches.
    /// </summary>
    public T FindItem(System.Func<T, bool> comparison)
    {
        for(int i=0; i < m_items.Count; i++)
        {
            var item = m_items[i];
            if (comparison(item))
            {
                return item;
            }
        }

        return default(T);
    }

    /// <summary>
    /// Throws for an index outside the list, unlike the clamped top and bottom indexes.
    /// </summary>
    public T GetItem(int index)
    {
        return m_items[index];
    }

    public int GetTopItemIndex()
    {
        var itemTransform = m_scrollRect.content.transform.GetChild(0) as RectTransform;
        float itemHeight = itemTransform.rect.height;
        float rectHeight = m_scrollRect.viewport.rect.height;
        
        var currentTopItem = m_scrollRect.content.anchoredPosition.y / itemHeight;
        int result = Mathf.FloorToInt(currentTopItem);
        result = Mathf.Clamp(result, 0, m_items.Count - 1);
        return result;
    }

    /// <summary>
    /// The last row shown, even in part: the top row plus the rows in view minus one, rounded up,
    /// e.g. y 250, rows of 120 and 4 in view gives ceil(2.08 + 3) = 6, then clamped to the last
    /// item.
    /// </summary>
    public int GetBottomItemIndex()
    {
        var itemTransform = m_scrollRect.content.transform.GetChild(0) as RectTransform;
        float itemHeight = itemTransform.rect.height;
        float rectHeight = m_scrollRect.viewport.rect.height;
        int itemsInView = Mathf.FloorToInt(rectHeight / itemHeight);
        
        var currentScroll = m_scrollRect.content.anchoredPosition.y / itemHeight;
        var currentBottomItem = currentScroll + itemsInView - 1;
        int result = Mathf.CeilToInt(currentBottomItem);
        result = Mathf.Clamp(result, 0, m_items.Count - 1);
        return result;
    }
}
