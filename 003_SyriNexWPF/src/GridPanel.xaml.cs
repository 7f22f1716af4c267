/*
 * Lays out child entries on a WPF Grid by packing each one, in child order, into the first free
 * block of cells found scanning row by row, and grows the grid downward when an entry does not
 * fit. Setting GridSize rebuilds the row and column definitions through ReconfigureGrid, which
 * ends in RecalcGrid. AddEntry also ends in RecalcGrid, so every change re-places all entries from
 * scratch. RecalcGrid tracks occupied cells in an array sized from GridSize, and when it grows the
 * grid it adds a row and raises GridSize's row count to match, without re-entering the rebuild.
 */
using System;
using System.Linq;

namespace SyriNex.WPF
{
    /// <summary>
    /// Interaction logic for GridPanel.xaml
    /// </summary>
    public partial class GridPanel
    {
        /// <summary>
        /// Backing tuple for GridSize; RecalcGrid reads Item1 as the column count and Item2 as the
        /// row count.
        /// </summary>
        private (int, int) _GridSize;
        public (int, int) GridSize
        {
            get { return _GridSize; }
            set
            {
                // Dispatcher processing is suspended until the using block is disposed, so no
                // queued work runs against a half-rebuilt grid.
                using (this.Dispatcher.DisableProcessing())
                {
                    _GridSize = value;
                    ReconfigureGrid();
                }
            }
        }

        public GridPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the created entry so the caller keeps a handle to the wrapper that now hosts the
        /// content.
        /// </summary>
        public GridPanelEntry AddEntry(Object xContent, (int, int) iPanelSize)
        {
            try
            {
                GridPanelEntry newEntry = new GridPanelEntry(iPanelSize);
                newEntry.Content = xContent;
                MainGrid.Children.Add(newEntry);
                // Every existing entry is placed again, not just the new one, so earlier entries
                // may keep their spots while the new one takes the first gap left.
                RecalcGrid();
                return newEntry;
            }
            catch { throw; }
        }

        /// <summary>
        /// The catch rethrows the original exception unchanged.
        /// </summary>
        private void ReconfigureGrid()
        {
            try
            {
                if (this.GridSize.Item2 < MainGrid.RowDefinitions.Count)
                {
                    for (int i = 0; i < GridSize.Item2 - MainGrid.RowDefinitions.Count - 1; i++)
                    {
                        MainGrid.RowDefinitions.RemoveAt(GridSize.Item2 + i);
                    }
                }
                else
                {
                    // Removes every row definition except the first; the column block below does
                    // the same for columns.
                    for (int i = MainGrid.RowDefinitions.Count - 1; i > 0; i--)
                    {
                        MainGrid.RowDefinitions.RemoveAt(i);
                    }
                }
                if (this.GridSize.Item1 < MainGrid.ColumnDefinitions.Count)
                {
                    for (int i = 0; i < GridSize.Item1 - MainGrid.ColumnDefinitions.Count - 1; i++)
                    {
                        MainGrid.ColumnDefinitions.RemoveAt(GridSize.Item1 + i);
                    }
                }
                else
                {
                    for (int i = MainGrid.ColumnDefinitions.Count - 1; i > 0; i--)
                    {
                        MainGrid.ColumnDefinitions.RemoveAt(i);
                    }
                }
                // Fresh definitions are appended after any that remain; RecalcGrid's final
                // RemoveRange calls trim rows beyond Item2 and columns beyond Item1.
                for (int i = 0; i < GridSize.Item2; i++)
                {
                    MainGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());
                }
                for (int i = 0; i < GridSize.Item1; i++)
                {
                    MainGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
                }
                RecalcGrid();
            }
            catch { throw; }
        }

        private void RecalcGrid()
        {
            try
            {
                // Indexed [row, column]; true marks a cell already taken by a placed entry.
                bool[,] arrBrick = new bool[GridSize.Item2, GridSize.Item1];

                // Tries each free top-left cell in row-major order and places the entry at the
                // first one where its whole PanelSize block is inside the grid and unoccupied;
                // returns false if none exists.
                bool SetGrid(GridPanelEntry entry)
                {
                    for (int y = 0; y < GridSize.Item2; y++)
                    {
                        for (int x = 0; x < GridSize.Item1; x++)
                        {
                            if (!arrBrick[y, x])
                            {
                                bool isBlock = false;
                                for (int by = 0; by < entry.PanelSize.Item2 && !isBlock; by++)
                                {
                                    for (int bx = 0; bx < entry.PanelSize.Item1 && !isBlock; bx++)
                                    {
                                        // A block cell outside the grid counts as blocked, so
                                        // entries never overhang the right or bottom edge.
                                        if (y + by < GridSize.Item2 && x + bx < GridSize.Item1)
                                        {
                                            if (arrBrick[y + by, x + bx])
                                            {
                                                isBlock = true;
                                            }
                                        }
                                        else
                                        {
                                            isBlock = true;
                                        }
                                    }
                                }
                                // A zero width or height marks no cells, so such an entry lands on
                                // the first free cell and leaves it free.
                                if (!isBlock)
                                {
                                    for (int by = 0; by < entry.PanelSize.Item2; by++)
                                    {
                                        for (int bx = 0; bx < entry.PanelSize.Item1; bx++)
                                        {
                                            arrBrick[y + by, x + bx] = true;
                                        }
                                    }
                                    System.Windows.Controls.Grid.SetColumn(entry, x);
                                    System.Windows.Controls.Grid.SetRow(entry, y);
                                    return true;
                                }
                            }
                        }
                    }
                    return false;
                }

                // Example: with 3 columns and 2 rows, an entry of size (2,1) takes row 0, columns
                // 0–1. A (2,2) entry then fails everywhere, a row is added, and it lands at row 1,
                // column 0.
                foreach (GridPanelEntry entry in MainGrid.Children)
                {
                    // Each failed attempt adds one row and retries the same entry until it fits;
                    // an entry wider than the grid never fits, so it is left unplaced.
                    while (!SetGrid(entry) && GridSize.Item1 > 0 && entry.PanelSize.Item1 <= GridSize.Item1)
                    {
                        MainGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition());

                        // The occupancy array is copied into one a row taller so the marks of
                        // entries already placed carry over.
                        bool[,] newArrBrick = new bool[GridSize.Item2 + 1, GridSize.Item1];
                        for (int y = 0; y < GridSize.Item2; y++)
                        {
                            for (int x = 0; x < GridSize.Item1; x++)
                            {
                                newArrBrick[y, x] = arrBrick[y, x];
                            }
                        }
                        arrBrick = newArrBrick;

                        // The backing field is set, not the property, so the rebuild is not
                        // re-entered and the array stays as tall as GridSize.
                        this._GridSize = (this.GridSize.Item1, this.GridSize.Item2 + 1);
                    }
                }
                if (MainGrid.RowDefinitions.Count > this.GridSize.Item2)
                {
                    MainGrid.RowDefinitions.RemoveRange(this.GridSize.Item2, MainGrid.RowDefinitions.Count - this.GridSize.Item2);
                }
                if (MainGrid.ColumnDefinitions.Count > this.GridSize.Item1)
                {
                    MainGrid.ColumnDefinitions.RemoveRange(this.GridSize.Item1, MainGrid.ColumnDefinitions.Count - this.GridSize.Item1);
                }
            }
            catch { throw; }
        }
    }
}
