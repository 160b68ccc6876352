/*
 * Lays out the children of a LayoutGroup in one of seven modes, and all of the positioning happens
 * inside CalculateLayoutInputHorizontal. FillColumns and FillRows flow the children at their own
 * scaled size and wrap them into new rows or columns. Those two modes then resize this rect along
 * the growing axis and copy that size into the LayoutElement's preferred size. The other modes
 * work out a Rows by Columns grid and, when FitX or FitY is set, compute the cell size from the
 * rect, padding and spacing. They then place and size every child row by row. The passes overwrite
 * the public Rows, Columns and CellSize.
 */
using Utils;
using UnityEngine;
using UnityEngine.UI;

namespace UIElements.Layout
{
    [RequireComponent(typeof(LayoutElement))]
    public class FlexibleGridLayout : LayoutGroup
    {
        public int Rows;
        public int Columns;
        public Vector2 CellSize;
        public Vector2 Spacing;

        public enum FitType
        {
            Uniform,
            Width,
            Height,
            FixedRows,
            FixedColumns,
            /// <summary>
            /// Works like FillColumns with the axes swapped: it fills top to bottom and starts a
            /// new column when the next child would pass the bottom padding.
            /// </summary>
            FillColumns,
            FillRows
        }
        
        [Tooltip("Layout type\r\nUniform - Evenly layout items on X and Y.\r\nWidth - Change children size to fit in X.\r\nHeight - Change children size to fit in Y.\r\nFixed Rows - Calculate Columns to fit in defined Row amount.\r\nFixed Columns - Calculate Rows to fit in defined Column amount.\r\nFill Columns - Place children in columns as long as it fits with original child size, then start new row.")]
        public FitType fitType;
        
        /// <summary>
        /// When true, the grid modes replace CellSize.x with the width computed from the rect;
        /// Uniform, Width and Height force both flags on.
        /// </summary>
        public bool FitX;
        public bool FitY;
        /// <summary>
        /// Reverses the placement order in the FillColumns and FillRows modes.
        /// </summary>
        public bool ReverseLayout;
        /// <summary>
        /// Fetched with GetComponent when left unassigned; it receives the computed preferred
        /// height or width.
        /// </summary>
        public LayoutElement layoutElement;

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();

            float parentWidth, parentHeight;
            float cellWidth, cellHeight;
            int rowCount;
            int rowCountNormal;



            if (fitType == FitType.FillColumns)
            {
                // Row height comes from CellSize.y, which is kept as set; CellSize.x is zeroed
                // because each child's own width is used.
                CellSize.x = 0f;
                rowCount = 1;
                int currentColumn = 1;
                // Running x of the right edge of the current row, starting inside the left
                // padding.
                float currentlyOccupiedWidth = padding.left;

                for (int i = 0; i < rectChildren.Count; i++)
                {
                    var currentRect = rectChildren[ReverseLayout ? rectChildren.Count - 1 - i : i];

                    if (currentRect.ObjectIgnoresLayout())
                    {
                        continue;
                    }

                    // The child's width after scale; every child after the first in a row also
                    // carries the spacing in front of it.
                    float currentObjectWidth = (currentRect.sizeDelta.x * currentRect.localScale.x);
                    if (currentColumn != 1)
                    {
                        currentObjectWidth += this.Spacing.x;
                    }
                    
                    // Create new row for the item if it won't fit in current row. Ignore the spacing on the left edge (add it back to the total width).
                    if (currentlyOccupiedWidth + currentObjectWidth + padding.right > rectTransform.rect.width)
                    {
                        // Example: with rect width 300, padding 10 and 10, spacing 5 and children
                        // 100 wide, the first child ends at 110 and the second (105 with spacing)
                        // at 215. The third would need 215+105+10=330, more than 300, so it opens
                        // row 2 at x 10 with its spacing removed.
                        rowCount++;
                        currentColumn = 1;
                        currentlyOccupiedWidth = padding.left;
                        currentObjectWidth -= this.Spacing.x;
                    }

                    // xPos is the child's left edge: right after the padding in the first column,
                    // after the spacing otherwise.
                    float xPos = currentColumn == 1 ? currentlyOccupiedWidth : currentlyOccupiedWidth + this.Spacing.x;
                    currentlyOccupiedWidth += currentObjectWidth;
                    // Every row has the same height: row n starts at padding.top +
                    // (n-1)*(CellSize.y+Spacing.y).
                    float yPos = padding.top + ((rowCount - 1) * CellSize.y) + ((rowCount - 1) * Spacing.y);

                    // A child is moved only when its current offset magnitude differs;
                    // SetChildAlongAxis without a size argument keeps the child's size.
                    if (Mathf.Abs(currentRect.offsetMin[0]) != xPos)
                    {
                        SetChildAlongAxis(currentRect, 0, xPos);
                    }
                    if (Mathf.Abs(currentRect.offsetMax[1]) != yPos)
                    {
                        SetChildAlongAxis(currentRect, 1, yPos);
                    }
                    
                    currentColumn += 1;
                }

                Rows = rowCount;
                // Height = top and bottom padding + Rows*CellSize.y + (Rows-1)*Spacing.y; for
                // example, 2 rows of 50 with spacing 5 and padding 10 and 10 give 125.
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, padding.top + padding.bottom + (Rows * CellSize.y) + ((Rows - 1) * Spacing.y));
                
                if ((layoutElement == null))
                {
                    layoutElement = GetComponent<LayoutElement>();
                }

                // The LayoutElement is enabled and given the same height, so parent layouts read
                // the wrapped size.
                layoutElement.enabled = true;
                layoutElement.preferredHeight = rectTransform.sizeDelta.y;
                return;
            }
            else if (fitType == FitType.FillRows)
            {
                // Column width comes from CellSize.x; CellSize.y is zeroed because each child's
                // own height is used.
                CellSize.y = 0f;
                rowCountNormal = 1;
                int currentColumn = 1;
                float currentlyOccupiedHeight = padding.top;
                
                for (int i = 0; i < rectChildren.Count; i++)
                {
                    var currentRect = rectChildren[ReverseLayout ? rectChildren.Count - 1 - i : i];

                    if (currentRect.ObjectIgnoresLayout())
                    {
                        continue;
                    }

                    float currentObjectHeight = (currentRect.sizeDelta.y * currentRect.localScale.y);
                    if (currentColumn != 1)
                    {
                        currentObjectHeight += this.Spacing.y;
                    }

                    // Create new column for the item if it won't fit in current column. Ignore the spacing on the top edge (add it back to the total height).
                    if (currentlyOccupiedHeight + currentObjectHeight + padding.bottom > rectTransform.rect.height)
                    {
                        // rowCountNormal counts columns here, and each new column restarts at
                        // padding.top.
                        rowCountNormal++;
                        currentColumn = 1;
                        currentlyOccupiedHeight = padding.top;
                        currentObjectHeight -= this.Spacing.y;
                    }

                    float yPos = currentColumn == 1 ? currentlyOccupiedHeight : currentlyOccupiedHeight + this.Spacing.y;
                    currentlyOccupiedHeight += currentObjectHeight;
                    // Column n starts at padding.left + (n-1)*(CellSize.x+Spacing.x).
                    float xPos = padding.left + ((rowCountNormal - 1) * CellSize.x) + ((rowCountNormal - 1) * Spacing.x);

                    if (Mathf.Abs(currentRect.offsetMin[1]) != yPos)
                    {
                        SetChildAlongAxis(currentRect, 1, yPos);
                    }
                    if (Mathf.Abs(currentRect.offsetMax[0]) != xPos)
                    {
                        SetChildAlongAxis(currentRect, 0, xPos);
                    }

                    currentColumn += 1;
                }

                Columns = rowCountNormal;
                // Width grows with the column count, using the same formula as the height in
                // FillColumns.
                rectTransform.sizeDelta = new Vector2(padding.left + padding.right + (Columns * CellSize.x) + ((Columns - 1) * Spacing.x), rectTransform.sizeDelta.y);

                if ((layoutElement == null))
                {
                    layoutElement = GetComponent<LayoutElement>();
                }

                layoutElement.enabled = true;
                layoutElement.preferredWidth = rectTransform.sizeDelta.x;
                return;
            }
            else if (fitType == FitType.Width || fitType == FitType.Height || fitType == FitType.Uniform)
            {
                FitX = true;
                FitY = true;
                // Starts from a square grid sized by transform.childCount: 5 children give a
                // square root of 2.24, so a 3 by 3 grid.
                float sqrRt = Mathf.Sqrt(transform.childCount);
                Rows = Mathf.CeilToInt(sqrRt);
                Columns = Mathf.CeilToInt(sqrRt);
            }

            // Width and FixedColumns keep Columns and shrink Rows, so 5 children in 3 columns give
            // Rows = ceil(5/3) = 2; Height and FixedRows do the same for Columns. Uniform keeps
            // the square. FixedColumns needs Columns above zero, and FixedRows needs Rows above
            // zero.
            if (fitType == FitType.Width || fitType == FitType.FixedColumns)
            {
                Rows = Mathf.CeilToInt(transform.childCount / (float)Columns);
            }
            else if (fitType == FitType.Height || fitType == FitType.FixedRows)
            {
                Columns = Mathf.CeilToInt(transform.childCount / (float)Rows);
            }
            
            parentWidth = rectTransform.rect.width;
            parentHeight = rectTransform.rect.height;

            // Each cell's share after removing padding and the gaps between cells: width 320, 3
            // columns, spacing 10 and padding 10 on each side give (320-20-20)/3 = 93.33.
            cellWidth = (parentWidth / (float)Columns) - ((this.Spacing.x / (float)Columns) * (Columns - 1)) - (padding.left / (float)Columns) - (padding.right / (float)Columns);
            cellHeight = (parentHeight / (float)Rows) - ((this.Spacing.y / (float)Rows) * (Rows - 1)) - (padding.top / (float)Rows) - (padding.bottom / (float)Rows);

            CellSize.x = FitX ? cellWidth : CellSize.x;
            CellSize.y = FitY ? cellHeight : CellSize.y;

            for (int i = 0; i < rectChildren.Count; i++)
            {
                // Children fill row by row: with 3 columns, index 4 lands in row 1, column 1.
                int rowIndex = i / Columns;
                int columnIndex = i % Columns;
                
                var child = rectChildren[i];

                var xPos = (CellSize.x * columnIndex) + (Spacing.x * columnIndex) + (padding.left);
                var yPos = (CellSize.y * rowIndex) + (Spacing.y * rowIndex) + (padding.top);

                // Unlike the fill modes, these calls also set each child's size to the cell size.
                SetChildAlongAxis(child, 0, xPos, CellSize.x);
                SetChildAlongAxis(child, 1, yPos, CellSize.y);
            }
        }

        public override void CalculateLayoutInputVertical()
        {

        }

        public override void SetLayoutHorizontal()
        {
        }

        public override void SetLayoutVertical()
        {
        }
    }
}
