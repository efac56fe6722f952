/*
 * Vertical picker wheel. Rows are stacked down the content at itemStep spacing, and a content y
 * offset of n * itemStep brings row n into view. A vertical drag moves the content directly. On
 * release the drag picks the current row, and Update then glides the content to that row's offset.
 * Init must run before AddItem or any drag, because it captures the viewport size and the drag
 * speed factor. The listener set by setDelegate hears about row changes, and the chosen row is
 * drawn as active.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public delegate void PickerViewItemChanged(int itemId);

public class PickerView : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{

    /// <summary>
    /// While a drag is in progress, Update leaves the content where the finger put it.
    /// </summary>
    private bool _startDrag = false;
    private Vector2 _startPosition = new Vector2();
    private Vector2 _lastPosition = new Vector2();

    public RectTransform content;
    public RectTransform viewPort;
    private Vector2 realVeiwportSize;
    public int currentItem { get {return _currentItem;} set {setCurrentItemImmediately(value);} } 

    private PickerViewItemChanged pickerViewItemChanged;
    private List<PickerViewElement> items = new List<PickerViewElement>();
    private int _currentItem = 0;

    /// <summary>
    /// 0 means undecided, 1 vertical and 2 horizontal. Only vertical drags move the content or
    /// change the row.
    /// </summary>
    private int scrollDir;

    private float _itemStep = 100.0f;

    private float _itemShift = 0;

    private Vector2 scrollSpeedCoef;

    public float itemStep
    {
        get { return _itemStep; }
        set { _itemStep = value; }
    }

    public float itemShift
    {
        get { return _itemShift; }
        set { _itemShift = value; }
    }

    public void Init()
    {
        realVeiwportSize = viewPort.rect.size;
        // Converts screen-pixel drag into canvas units with extra speed; a canvas scale of 2 gives
        // 1.4 / 2 = 0.7.
        scrollSpeedCoef = new Vector2(1.4f/WinManager.instance.canvasScale.x, 1.4f / WinManager.instance.canvasScale.y);
    }

    void Update()
    {
        if (_startDrag)
            return;

        // Moves the content toward the target at 150 units per second and jumps straight onto it
        // within half a step. With step 30 and row 2 (target 60), a y of 100 is 40 away and keeps
        // moving, while a y of 70 is 10 away and snaps to 60.
        if (Mathf.Abs(_currentItem * itemStep - Mathf.Abs(content.anchoredPosition.y)) > 0.01)
        {
            float sign = Mathf.Sign(_currentItem * itemStep - content.anchoredPosition.y);
            float shiftValue = sign * 150.0f * Time.deltaTime;

            if (Mathf.Abs(_currentItem * itemStep - Mathf.Abs(content.anchoredPosition.y)) < itemStep * 0.5f)
                content.anchoredPosition = new Vector2(content.anchoredPosition.x, _currentItem * itemStep);
            else
                content.anchoredPosition = new Vector2(content.anchoredPosition.x, content.anchoredPosition.y + shiftValue);
        }
    }

    public void setDelegate(PickerViewItemChanged _pickerViewItemChanged)
    {
        pickerViewItemChanged = _pickerViewItemChanged;
    }

    public void Clear()
    {
        foreach(PickerViewElement el in items)
        {
            GameObject.Destroy(el.gameObject);
        }
        items.Clear();
        _currentItem = 0;
    }

    public void AddItem(string itemStr)
    {
		GameObject element =  PrefabWorkController.Instantiate ("Prefabs/elements/PickerViewElement");
        PickerViewElement pickerViewElement = element.GetComponent<PickerViewElement>();
        pickerViewElement.setText(itemStr);
        // Only the first row starts active, to match _currentItem starting at 0.
        pickerViewElement.isActive = (items.Count == 0);

        pickerViewElement.rt.sizeDelta = new Vector2(realVeiwportSize.x,itemStep);
        items.Add(pickerViewElement);
        element.transform.SetParent(content.transform);
        element.transform.localScale = new Vector3(1,1,1);
        // Row n sits at y = -n * itemStep - half the viewport height. With step 30 and a viewport
        // 120 high, row 2 sits at -120.
        pickerViewElement.rt.anchoredPosition = new Vector2(itemShift,-(items.Count - 1) * itemStep - realVeiwportSize.y /2);
    }

    public void AddInToItem(GameObject obj,int itemIndex)
    {
        obj.transform.SetParent(items[itemIndex].transform);
    }

    /// <summary>
    /// Does nothing, and fires no callback, when index is already current. The index must be a
    /// valid row.
    /// </summary>
    public void setCurrentItemImmediately(int index)
    {
        if(_currentItem != index)
        {
            int prev = _currentItem;
            _currentItem = index;
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, _currentItem * itemStep);
            items[prev].isActive = false;
            items[_currentItem].isActive = true;
            if (pickerViewItemChanged != null)
                pickerViewItemChanged(_currentItem);
        }
    }

    /// <summary>
    /// Unlike setCurrentItemImmediately, this always fires the callback and does not change which
    /// row is drawn as active.
    /// </summary>
    public void setItem(int index)
    {
        _currentItem = index;       	
        content.anchoredPosition = new Vector2(content.anchoredPosition.x,_currentItem*itemStep);
        if (pickerViewItemChanged != null)
            pickerViewItemChanged(_currentItem);                
    }


    public void OnBeginDrag(PointerEventData eventData)
    {
        _startPosition = eventData.position;
        _lastPosition = eventData.position;
        scrollDir = 0;
        _startDrag = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 shift = eventData.position - _lastPosition;
        // Moves whose squared length is under 2% of a step are skipped without updating
        // _lastPosition, so they add up into the next event.
        if (shift.sqrMagnitude < itemStep * 0.02f)
            return;

        // The direction is fixed by the first large enough move and kept until the drag ends.
        if (scrollDir == 0)
        {
            if (Mathf.Abs(shift.x) > Mathf.Abs(shift.y))
                scrollDir = 2;
            else
                scrollDir = 1;
        }
        else if (scrollDir == 1)
        {
            float k = 1.0f;
            // Past the last row, or above the first, further outward dragging is ignored while
            // dragging back still works.
            if (content.anchoredPosition.y >= (items.Count - 1) * itemStep && shift.y > 0)
                k = 0.0f;
            else if (content.anchoredPosition.y <= 0 && shift.y < 0)
                k = 0.0f;

            content.anchoredPosition = new Vector2(content.anchoredPosition.x,content.anchoredPosition.y + shift.y * scrollSpeedCoef.y * k);
        }

        _lastPosition = eventData.position;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        _startDrag = false;

        // The row choice uses the whole drag since OnBeginDrag, scaled like the live movement.
        Vector2 shift = eventData.position - _startPosition;
        shift.x *= scrollSpeedCoef.x;
        shift.y *= scrollSpeedCoef.y;

        // Drags of under 2% of a step keep the current row, and Update glides the content back to
        // it.
        if (Mathf.Abs(shift.y) < itemStep * 0.02f)
            return;

        if (scrollDir == 1)
        {
            int prev = _currentItem;
            // A drag of a full step or more snaps to the nearest item, e.g. offset 95 with step 30
            // gives (95+15)/30 = item 3, kept within the first and last item when the drag
            // overshoots an end; a drag between half and one step moves by one item.
            if (Mathf.Abs(shift.y) >= itemStep)
            {
                _currentItem = Mathf.Clamp((int)((content.anchoredPosition.y + itemStep * 0.5f) / itemStep), 0, items.Count - 1);
            }
            else if (Mathf.Abs(shift.y) > itemStep * 0.5f)
            {
                if (shift.y > 0 && _currentItem < items.Count - 1)
                    _currentItem++;
                else if (shift.y < 0 && _currentItem > 0)
                    _currentItem--;
            }

            // Highlight changes and the callback happen only when the row actually changed.
            if (prev != _currentItem)
            {
                items[prev].isActive = false;
                items[_currentItem].isActive = true;
                if (pickerViewItemChanged != null)
                    pickerViewItemChanged(_currentItem);
            }
        }
    }
}
