// Stand-in for EnhancedScroller's EnhancedScroller (EnhancedUI.EnhancedScroller): a vertical list
// that asks its Delegate for the cell count and sizes on ReloadData and for a view of each cell in
// the visible range (the rect's height plus lookAheadBefore/After around ScrollPosition). Views
// leaving the range are recycled and handed out again by GetCellView for a prefab of the same
// identifier and type. A new Delegate reloads at the next Update unless ReloadData comes first. No drawing.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EnhancedUI.EnhancedScroller
{
    public partial class EnhancedScroller : MonoBehaviour, IBeginDragHandler, IEndDragHandler
    {
        public enum TweenType
        {
            immediate
        }

        public enum LoopJumpDirectionEnum
        {
            Closest,
            Up,
            Down
        }

        public enum CellViewPositionEnum
        {
            Before,
            After
        }

        private static readonly List<EnhancedScroller> Dragging = new List<EnhancedScroller>();

        public float lookAheadBefore;

        public float lookAheadAfter;

        private IEnhancedScrollerDelegate scrollerDelegate;

        private bool reloadData;

        public IEnhancedScrollerDelegate Delegate
        {
            get { return scrollerDelegate; }
            set
            {
                scrollerDelegate = value;
                reloadData = true;
            }
        }

        private readonly List<float> cellSizes = new List<float>();

        private readonly List<float> cellOffsets = new List<float>();

        private readonly List<EnhancedScrollerCellView> activeCellViews = new List<EnhancedScrollerCellView>();

        private readonly List<EnhancedScrollerCellView> recycledCellViews = new List<EnhancedScrollerCellView>();

        private float scrollPosition;

        private LayoutElement lastPadder;

        public int StartCellViewIndex { get; private set; }

        public int EndCellViewIndex { get; private set; } = -1;

        public LayoutElement LastPadder => lastPadder != null ? lastPadder : lastPadder = CreatePadder();

        public float ScrollRectSize
        {
            get
            {
                var rectTransform = transform as RectTransform;
                return rectTransform != null ? rectTransform.rect.height : 0f;
            }
        }

        private float ScrollSize => Mathf.Max(0f, ContentSize - ScrollRectSize);

        private float ContentSize => cellOffsets.Count == 0 ? 0f : cellOffsets[cellOffsets.Count - 1] + cellSizes[cellSizes.Count - 1];

        public float ScrollPosition => scrollPosition;

        public static bool AnyDragging()
        {
            return Dragging.Exists(s => s != null && s.isActiveAndEnabled);
        }

        public void ReloadData(float scrollPositionFactor = 0f)
        {
            reloadData = false;
            cellSizes.Clear();
            cellOffsets.Clear();
            for (int i = activeCellViews.Count - 1; i >= 0; i--)
            {
                Recycle(activeCellViews[i]);
            }
            activeCellViews.Clear();
            StartCellViewIndex = 0;
            EndCellViewIndex = -1;
            if (Delegate == null)
            {
                return;
            }
            int count = Delegate.GetNumberOfCells(this);
            float offset = 0f;
            for (int i = 0; i < count; i++)
            {
                float size = Delegate.GetCellViewSize(this, i);
                cellOffsets.Add(offset);
                cellSizes.Add(size);
                offset += size;
            }
            scrollPosition = Mathf.Clamp(scrollPositionFactor * ScrollSize, 0f, ScrollSize);
            ShowVisibleCells();
        }

        protected virtual void Update()
        {
            if (reloadData)
            {
                ReloadData();
            }
        }

        public void RefreshActiveCellViews()
        {
            foreach (var cellView in activeCellViews.ToArray())
            {
                cellView.RefreshCellView();
            }
        }

        public void ClearAll()
        {
            foreach (var cellView in activeCellViews)
            {
                Destroy(cellView.gameObject);
            }
            foreach (var cellView in recycledCellViews)
            {
                Destroy(cellView.gameObject);
            }
            activeCellViews.Clear();
            recycledCellViews.Clear();
            StartCellViewIndex = 0;
            EndCellViewIndex = -1;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            var cellView = recycledCellViews.Find(v => v.cellIdentifier == cellPrefab.cellIdentifier && v.GetType() == cellPrefab.GetType());
            if (cellView != null)
            {
                recycledCellViews.Remove(cellView);
                cellView.gameObject.SetActive(true);
            }
            else
            {
                cellView = Instantiate(cellPrefab, transform);
                cellView.cellIdentifier = cellPrefab.cellIdentifier;
            }
            return cellView;
        }

        public EnhancedScrollerCellView GetCellViewAtDataIndex(int dataIndex)
        {
            return activeCellViews.Find(v => v.dataIndex == dataIndex);
        }

        public float GetScrollPositionForCellViewIndex(int cellViewIndex, CellViewPositionEnum insertPosition)
        {
            if (cellViewIndex < 0 || cellViewIndex >= cellOffsets.Count)
            {
                return 0f;
            }
            float position = cellOffsets[cellViewIndex];
            return insertPosition == CellViewPositionEnum.After ? position + cellSizes[cellViewIndex] : position;
        }

        public void SetScrollPositionImmediately(float scrollPosition)
        {
            this.scrollPosition = Mathf.Clamp(scrollPosition, 0f, ScrollSize);
            ShowVisibleCells();
        }

        public void JumpToDataIndex(int dataIndex, float scrollerOffset = 0f, float cellOffset = 0f, bool useSpacing = true,
            TweenType tweenType = TweenType.immediate, float tweenTime = 0f,
            Action jumpComplete = null, LoopJumpDirectionEnum loopJumpDirection = LoopJumpDirectionEnum.Closest, bool forceCalculateRange = false)
        {
            if (dataIndex >= 0 && dataIndex < cellOffsets.Count)
            {
                float target = cellOffsets[dataIndex] - scrollerOffset * ScrollRectSize + cellOffset * cellSizes[dataIndex];
                SetScrollPositionImmediately(target);
            }
            jumpComplete?.Invoke();
        }

        public void IgnoreLoopJump(bool ignore)
        {
        }

        public bool NeedsScrollbar()
        {
            return ContentSize > ScrollRectSize;
        }

        public float GetSpaceAfterLastItem()
        {
            return Mathf.Max(0f, ScrollRectSize - ContentSize);
        }

        public void OnBeginDrag(PointerEventData data)
        {
            if (!Dragging.Contains(this))
            {
                Dragging.Add(this);
            }
        }

        public void OnEndDrag(PointerEventData data)
        {
            Dragging.Remove(this);
        }

        protected virtual void OnDisable()
        {
            Dragging.Remove(this);
        }

        private void ShowVisibleCells()
        {
            if (Delegate == null || cellOffsets.Count == 0)
            {
                return;
            }
            float from = scrollPosition - lookAheadBefore;
            float to = scrollPosition + ScrollRectSize + lookAheadAfter;
            int start = cellOffsets.Count;
            int end = -1;
            for (int i = 0; i < cellOffsets.Count; i++)
            {
                if (cellOffsets[i] + cellSizes[i] >= from && cellOffsets[i] <= to)
                {
                    start = Mathf.Min(start, i);
                    end = i;
                }
            }
            for (int i = activeCellViews.Count - 1; i >= 0; i--)
            {
                var cellView = activeCellViews[i];
                if (cellView.dataIndex < start || cellView.dataIndex > end)
                {
                    activeCellViews.RemoveAt(i);
                    Recycle(cellView);
                }
            }
            for (int i = start; i <= end; i++)
            {
                if (GetCellViewAtDataIndex(i) != null)
                {
                    continue;
                }
                var cellView = Delegate.GetCellView(this, i, i);
                if (cellView == null)
                {
                    continue;
                }
                cellView.cellIndex = i;
                cellView.dataIndex = i;
                cellView.active = true;
                activeCellViews.Add(cellView);
            }
            StartCellViewIndex = start;
            EndCellViewIndex = end;
        }

        private void Recycle(EnhancedScrollerCellView cellView)
        {
            cellView.active = false;
            cellView.gameObject.SetActive(false);
            recycledCellViews.Add(cellView);
        }

        private LayoutElement CreatePadder()
        {
            var padder = new GameObject("Last Padder").AddComponent<LayoutElement>();
            padder.transform.SetParent(transform, false);
            padder.gameObject.SetActive(false);
            return padder;
        }
    }
}
