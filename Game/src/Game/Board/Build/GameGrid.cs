/*
 * Holds the level's cell grid and converts between world space and grid space for the board. Init
 * parses the rail network's rows of text into GridCell objects, a coroutine that may yield between
 * rows. Tunnel-portal and signal glyphs modify the cell built from the preceding symbol, and
 * semaphores get missing east–west links once every cell exists. AdjustSize then sizes the
 * background and Size from the grid dimensions. Lookups never return null, because out-of-range or
 * missing cells map to a shared wall-type VoidCell. SavedGameGrid stores only the dimensions and
 * rebuilds blank cells from them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using Game.Building;
using Game.Context;
using Game.Controller;
using Game.Level;
using Game.Placeables;
using Game.Railroad;


using UnityEngine;
using UnityEngine.UI;

namespace Game.Board.Build
{
    public class GameGrid : AbstractController
    {
        /// <summary>
        /// A visited cell that also records the direction of entry and, optionally, a line jumped
        /// over.
        /// </summary>
        public class DirectionalVisitedCell : VisitedCell
        {
            public readonly GridDirection VisitDirection;
            public readonly BendingLine JumpedOver;

            public DirectionalVisitedCell(GridCell gridCell, VisitedCell visitedFrom, float distance, float prebuiltDistance, GridDirection visitDirection, BendingLine jumpedOver = null)
                : base(gridCell, visitedFrom, distance, prebuiltDistance)
            {
                VisitDirection = visitDirection;
                JumpedOver = jumpedOver;
            }

            /// <summary>
            /// Equality adds VisitDirection to the base comparison, so the same cell reached from
            /// two directions counts as two different visits; JumpedOver plays no part.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (!base.Equals(obj))
                {
                    return false;
                }

                return (obj is DirectionalVisitedCell directional)
                    ? Equals(VisitDirection, directional.VisitDirection)
                    : false;
            }

            public override int GetHashCode()
            {
                // Mixes the base hash with the direction's hash, using 17 for a null direction.
                // Objects that are equal under Equals share both parts, so their hashes match.
                return base.GetHashCode() * 397 ^ (VisitDirection?.GetHashCode() ?? 17);
            }
        }

        [System.Serializable]
        public class SavedGameGrid
        {
            /// <summary>
            /// Only the row and column counts are kept; cell contents are not part of this state.
            /// </summary>
            private readonly int rows;
            private readonly int columns;

            private SavedGameGrid()
            {
            }

            public SavedGameGrid(GameGrid gameGrid)
            {
                this.rows = gameGrid.RowsCount();
                this.columns = gameGrid.ColumnsCount();
            }

            public void Load(GameGrid gameGrid)
            {
                // Replaces the grid with blank cells of the saved shape, each initialised with its
                // own coordinates.
                gameGrid.cells = new GridCell[rows][];

                for (int row = 0; row < this.rows; row++)
                {
                    gameGrid.cells[row] = new GridCell[this.columns];
                    for (int column = 0; column < this.columns; column++)
                    {
                        var cell = new GridCell();
                        cell.InitCell(column, row);

                        gameGrid.cells[row][column] = cell;
                    }
                }

                gameGrid.AdjustSize(rows, columns);
            }
        }

        [Header("Uncategorized")]
        public GameBoard GameBoard;

        public Vector2 Size { get; private set; }

        public GridCell VoidCell { get; private set; }

        [Header("Background")]
        public Image GridBackgroundFull;
        public SpriteRenderer Background;
        public SpriteRenderer BackgroundPattern;
        public Color DefaultGridColor;
        public Color WarningGridColor;

        [System.Obsolete]
        public enum TypeToBuild
        {
            Track,
            Tunnel,
            ManualSemaphore,
            AutoSemaphore,
            ShuntingSemaphore,
            Bulldoze,
            Wall,
            Platform,

            StationSign,

            AutoBlock,

            RoutingSensor,

            DepartureSensor,

            ArrivalSensor,

            CoachYard,

            DispatcherOffice,

            SchedulerOffice,

            ShuntingCircuit,

            StablingSensor,

            ShuntingSensor,

            ShuntingTrack,

            RelaySensor,

            PerpetualCircuit,
        }

        /// <summary>
        /// Jagged array indexed [row][column]; row 0 is built from the last string of the network's
        /// grid.
        /// </summary>
        private GridCell[][] cells;
        private GridCell bulldozeOrigin;
        private Color originalGridColor;

        protected override void Awake()
        {
            base.Awake();

            // Fallback returned for every lookup outside the grid or on a missing cell, marked as
            // a wall.
            VoidCell = new GridCell();
            VoidCell.InitCell(0, 0);
            VoidCell.Content = GridCell.ContentType.Wall;

            UpdateBackground();
            Hide();

            StartCoroutine(PreloadManualSignalBuilder());
        }

        private IEnumerator PreloadManualSignalBuilder()
        {
            // Start preloading expensive building items
            yield return new WaitForEndOfFrame();
            // Requests the builder and waits for the task without blocking the frame. The returned
            // builder object is destroyed right away, and a faulted result or one of another type
            // is left alone.
            var builderGettingTask = Deps.BuildingItemRepository.GetBuilder<Game.Building.Signal.ManualSignalItem>();
            yield return new WaitUntil(() => builderGettingTask.IsCompleted);
            if (builderGettingTask.IsCompletedSuccessfully
                && builderGettingTask.Result is Game.Building.Signal.ManualSignalBuilder ms)
            {
                Destroy(ms);
            }
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable keeps the handler registered only while
        /// the grid is enabled.
        /// </summary>
        void OnEnable()
        {
            Deps.EventManager.SettingsChanged += UpdateSettings;
        }

        void OnDisable()
        {
            Deps.EventManager.SettingsChanged -= UpdateSettings;
        }

        void UpdateSettings()
        {
            UpdateBackground();
        }

        public IEnumerator Init(RailNetwork railNetwork)
        {
            var resolveObsoleteSemaphoreConnections = new HashSet<GridCell>();

            var levelRows = railNetwork.Grid.Length;

            // Width is the largest count of text elements, not of chars, so combining marks such
            // as the portal glyphs add no columns.
            int maxColumnsWithoutCombining = railNetwork.Grid.Max(p =>
                             {
                                 var enumerator = StringInfo.GetTextElementEnumerator(new string(p));

                                 int count = 0;

                                 while (enumerator.MoveNext())
                                ++count;

                                 return count;
                             }
            );

            cells = new GridCell[levelRows][];

            for (var row = 0; row < levelRows; row++)
            {
                // Yields a frame whenever IsEnoughForFrame is true, so a large grid is built over
                // several frames.
                if (IsEnoughForFrame)
                {
                    yield return null;
                }

                // Strings are read in reverse, so the last string becomes row 0.
                var rowSymbols = railNetwork.Grid[levelRows - row - 1];

                cells[row] = new GridCell[maxColumnsWithoutCombining];

                int column = 0;
                GridCell cell = null;
                int idx = 0;
                bool extendRow = false;

                while (column < maxColumnsWithoutCombining || extendRow)
                {
                    extendRow = false;

                    // Past the end of a short row, symbol reads '\0' and nextSymbol reads ' ',
                    // which fills the rest of the row.
                    var symbol = idx >= rowSymbols.Length ? '\0' : rowSymbols[idx];
                    var nextSymbol = idx + 1 >= rowSymbols.Length ? ' ' : rowSymbols[idx + 1];

                    idx++;

                    // When the last column's symbol is followed by a portal glyph, one extra
                    // iteration runs. That glyph is then applied to the last cell instead of being
                    // dropped.
                    if (column == maxColumnsWithoutCombining - 1 && DecodeTunnelPortalGlyph(nextSymbol).HasValue)
                    {
                        extendRow = true;
                    }

                    int? tunnelPortalIndex = DecodeTunnelPortalGlyph(symbol);

                    // A portal glyph does not create a cell or advance column; it turns the
                    // preceding cell into a TunnelPortal with that index. A portal at the very
                    // start of a row is ignored.
                    if (tunnelPortalIndex.HasValue)
                    {
                        if (cell != null)
                        {
                            cell.Content = GridCell.ContentType.TunnelPortal;
                            cell.ContentId = tunnelPortalIndex;
                        }
                    }
                    else
                    {
                        cell = new GridCell();
                        cell.InitCell(column, row);
                        cells[row][column] = cell;

                        GridCell.ContentType content = DetermineContent(symbol, nextSymbol);

                        cell.Symbol = symbol;
                        if (TrackDefinition.PossibleTracks.ContainsKey(symbol))
                        {
                            cell.Tracks = TrackDefinition.PossibleTracks[symbol];
                        }
                        else if ((content == GridCell.ContentType.Platform)
                                 || (content == GridCell.ContentType.AutoBlock)
                                 || (content == GridCell.ContentType.AutoBlockRoutingSensor)
                                 || (content == GridCell.ContentType.AutoBlockArrivalSensor)
                                 || (content == GridCell.ContentType.AutoBlockBothSensors))
                        {
                            // These platform and autoblock contents have no track glyph of their
                            // own, so they get a straight east–west track.
                            cell.Tracks = (byte) (TrackDefinition.DirectionMasks[GridDirection.E] | TrackDefinition.DirectionMasks[GridDirection.W]);
                        }

                        cell.Content = content;

                        // A signal glyph overrides the content and is consumed here, so the next
                        // iteration skips it.
                        if (IsSignalGlyph(nextSymbol))
                        {
                            cell.Content = TrackDefinition.SignalContentMap[nextSymbol];
                            idx++;
                        }

                        if (cell.IsSemaphore())
                        {
                            resolveObsoleteSemaphoreConnections.Add(cell);
                        }

                        column++;
                    }
                }
            }

            // Runs after the whole grid exists, since it looks at neighbouring cells. A semaphore
            // gains an E or W track only where the cell reached by Move in that direction has a
            // track pointing back.
            foreach (var semaphoreCell in resolveObsoleteSemaphoreConnections)
            {
                // Moving along the track should still be allowed.
                if (semaphoreCell.Move(GridDirection.E).HasTrack(GridDirection.W))
                {
                    semaphoreCell.AddTrack(GridDirection.E);
                }
                if (semaphoreCell.Move(GridDirection.W).HasTrack(GridDirection.E))
                {
                    semaphoreCell.AddTrack(GridDirection.W);
                }
            }

            // Sized from the real row count and the text-element width; any extended portal
            // iteration does not widen the arrays.
            AdjustSize(cells.Length, maxColumnsWithoutCombining);
        }

        /// <summary>
        /// Is this symbol a special signal placeable?
        /// </summary>
        private static bool IsSignalGlyph(char symbol)
        {
            return TrackDefinition.SignalContentMap.Keys.Contains(symbol);
        }

        /// <summary>
        /// If this is a tunnel portal glyph, then return its index, else null.
        /// </summary>
        private static int? DecodeTunnelPortalGlyph(char symbol)
        {
            const char FIRST_TUNNEL_PORTAL = '̐'; // U+0310 COMBINING CANDRABINDU
            const char LAST_TUNNEL_PORTAL = '͟'; // U+035F COMBINING DOUBLE MACRON BELOW

            if (symbol < FIRST_TUNNEL_PORTAL)
            {
                return null;
            }

            if (symbol > LAST_TUNNEL_PORTAL)
            {
                return null;
            }

            // For example, U+0310 gives 0, U+0311 gives 1, and U+035F gives 79.
            return symbol - FIRST_TUNNEL_PORTAL;
        }

        /// <summary>
        /// Returns {top, right, bottom, left}: the indices of the first and last rows and columns
        /// that hold a non-empty cell. With 10 rows where rows 0–1 and 8–9 are empty, top = 2 and
        /// bottom = 10 - 2 - 1 = 7. If every row is empty, top equals the row count and bottom is
        /// -1.
        /// </summary>
        public int[] NonEmptyArea
        {
            get
            {
                bool Empty(GridCell[] array)
                {
                    // A null row counts as empty.
                    return array?.All(cell => cell.IsEmptySpace()) ?? true;
                }

                int CountLeadingEmpty(IEnumerable<GridCell[]> gridCells)
                {
                    return gridCells.TakeWhile(Empty).Count();
                }

                var top = CountLeadingEmpty(cells);
                var bottom = cells.Length - CountLeadingEmpty(cells.Reverse()) - 1;

                var transposed = Transposed();

                var left = CountLeadingEmpty(transposed);
                var right = transposed.Length - CountLeadingEmpty(transposed.Reverse()) - 1;

                return new[] { top, right, bottom, left };
            }
        }

        private GridCell[][] Transposed()
        {
            // The height of the result is the longest row; slots that shorter rows do not reach
            // stay null.
            var w = cells.Max(row => row.Length);

            var newMatrix = new GridCell[w][];

            for (var x = 0; x < w; x++)
                newMatrix[x] = new GridCell[cells.Length];

            for (var y = 0; y < cells.Length; y++)
            {
                var row = cells[y];
                for (var x = 0; x < row.Length; x++)
                    newMatrix[x][y] = row[x];
            }

            return newMatrix;
        }

        private static GridCell.ContentType DetermineContent(char c, char nextChar)
        {
            // A platform-number glyph always means Platform. A station glyph means Platform if a
            // platform number follows it, AutoBlock if one of the listed characters follows, and
            // Sign otherwise. Any other glyph is looked up in ContentMap, and unknown glyphs give
            // Null.
            if (Ctx.Deps.GameBoard.IsPlatformNumberIndication(c))
            {
                return GridCell.ContentType.Platform;
            }

            if (Ctx.Deps.GameBoard.IsStationIndication(c))
            {
                if (Ctx.Deps.GameBoard.IsPlatformNumberIndication(nextChar))
                {
                    return GridCell.ContentType.Platform;
                }

                switch (nextChar)
                {
                    case '-':
                    case '=':

                    case '>':
                    case ']':

                    case ')':
                    case '\u03CF': // ϏU+03CF GREEK CAPITAL KAI SYMBOL
                    case '\u03D3': // ϓU+03D3 GREEK UPSILON WITH ACUTE AND HOOK SYMBOL
                        return GridCell.ContentType.AutoBlock;
                }

                return GridCell.ContentType.Sign;
            }

            if (!TrackDefinition.ContentMap.ContainsKey(c))
            {
                return GridCell.ContentType.Null;
            }
            return TrackDefinition.ContentMap[c];
        }

        public void Hide()
        {
            GridBackgroundFull.gameObject.SetActive(false);
        }

        public void ShowForBuilding()
        {
            GridBackgroundFull.color = DefaultGridColor;
            GridBackgroundFull.gameObject.SetActive(true);
        }

        public void ShowForBulldozing()
        {
            GridBackgroundFull.color = WarningGridColor;
            GridBackgroundFull.gameObject.SetActive(true);
        }

        /// <summary>
        /// After this, every lookup returns VoidCell and both counts are 0.
        /// </summary>
        public void Clear()
        {
            Hide();
            cells = null;
        }

        public GridCell GetGridCell(int column, int row)
        {
            if (cells == null)
            {
                return VoidCell;
            }

            if (row < 0 || row >= RowsCount())
            {
                return VoidCell;
            }

            if (column < 0 || column >= ColumnsCount())
            {
                return VoidCell;
            }

            // Every row is checked against the width of row 0, which Init and Load give to all
            // rows.
            return cells[row][column] ?? VoidCell;
        }

        public int RowsCount()
        {
            return cells?.Length ?? 0;
        }

        public int ColumnsCount()
        {
            if (cells == null || cells.Length == 0)
            {
                return 0;
            }

            return cells[0].Length;
        }

        public GridCell GetGridCell(Vector2 point)
        {
            return GetGridCell((int)point.x, (int)point.y);
        }

        /// <summary>
        /// Size keeps at least 100×100 cells plus one cell of padding, while the grid image uses
        /// the real dimensions. For 20 rows and 150 columns, Size = (151·96, 101·96) = (14496,
        /// 9696) and the image is 14496 × 2016.
        /// </summary>
        void AdjustSize(int origRows, int origColumns)
        {
            var visibleRows = origRows;
            var visibleColumns = origColumns;

            const float CELL_SIZE = 96f;

            if (visibleRows < 100)
            {
                visibleRows = 100;
            }

            if (visibleColumns < 100)
            {
                visibleColumns = 100;
            }

            Size = new Vector2((visibleColumns + 1) * CELL_SIZE, (visibleRows + 1) * CELL_SIZE);

            GridBackgroundFull.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (origColumns + 1) * CELL_SIZE);
            GridBackgroundFull.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (origRows + 1) * CELL_SIZE);

            // The backdrop is three times Size and shifted by -(3S - S)/2 = -S, so it extends one
            // Size beyond the grid on each side.
            var paddedSize = Size * 3;

            Background.size = paddedSize;

            var paddedOffset = -(paddedSize - Size) / 2;

            Background.transform.position = paddedOffset;

            BackgroundPattern.size = paddedSize;
        }

        public GridCell GetGridCellFromWorldPoint(Vector3 point)
        {
            const float CELL_SIZE = 96f;
            const float HALF_CELL = 48f;
            
            // Cell n covers world coordinates from 96n - 48 (exclusive) to 96n + 48, so cell
            // centres sit on multiples of 96. For example, y = 100 gives ceil(52 / 96) = 1, and y
            // = 48 gives 0.
            var row = (int)System.Math.Ceiling((point.y - HALF_CELL) / CELL_SIZE);
            var column = (int)System.Math.Ceiling((point.x - HALF_CELL) / CELL_SIZE);

            return GetGridCell(column, row);
        }

        void UpdateBackground()
        {
            var color = Deps.Colors.BackgroundColor;

            Background.color = color;
        }

        public Vector2 ToGridPoint(Vector3 worldSpacePosition, bool halfCell = false)
        {
            var mouseInGridSpace = ToGridSpace(worldSpacePosition);

            var coefficient = halfCell ? 2 : 1;

            // Snaps to whole cells, or to half cells when halfCell is set. For x = 1.354 cells
            // this gives 1, or round(2.708) / 2 = 1.5. Math.Round sends exact midpoints to the
            // even value.
            var x = (float)System.Math.Round(mouseInGridSpace.x * coefficient) / coefficient;
            var y = (float)System.Math.Round(mouseInGridSpace.y * coefficient) / coefficient;

            return new Vector2(x, y);
        }

        public Vector2 ToGridSpace(Vector3 mousePositionInWorldSpace)
        {
            const float CELL_SIZE = 96f;

            // Z is dropped; grid space is world space divided by the 96-unit cell size.
            var x = mousePositionInWorldSpace.x / CELL_SIZE;
            var y = mousePositionInWorldSpace.y / CELL_SIZE;

            return new Vector2(x, y);
        }
    }
}
