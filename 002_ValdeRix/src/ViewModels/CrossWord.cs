using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// A crossword grid: its cells, its across and down words, and the word the typing follows.
    /// Compose places the words, Check compares the typed letters with them.
    /// </summary>
    public class CrossWord : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The shortest and longest words a crossword takes.
        /// </summary>
        public const int MinWordLength = 3;
        public const int MaxWordLength = 12;

        private double m_CellWidth = 30;
        private double m_CellHeight = 30;
        private int m_MaxSize;
        private int m_Columns;
        private int m_Rows;
        private List<CrossWordChar> m_Cells = new List<CrossWordChar>();
        private List<CrossWordItem> m_Words = new List<CrossWordItem>();
        private List<CrossWordItem> m_HorizontalWords = new List<CrossWordItem>();
        private List<CrossWordItem> m_VerticalWords = new List<CrossWordItem>();
        private CrossWordItem m_CurrentWord;
        private CrossWordChar m_SelectedChar;
        // The CollectionViewSource over m_Cells, made on first read of Characters. It is held as
        // object so that placing and checking words do not need WPF until a view asks for it.
        private object m_Characters;

        // Cells placed so far, by position (see Key), and the bounds they cover.
        private Dictionary<long, CrossWordChar> m_Grid;
        private int m_MinX;
        private int m_MinY;
        private int m_MaxX;
        private int m_MaxY;

        /// <summary>
        /// A crossword at most maxSize columns wide and maxSize rows high.
        /// </summary>
        public CrossWord(int maxSize = 20)
        {
            this.m_MaxSize = maxSize;
        }

        public double CellWidth
        {
            get { return this.m_CellWidth; }
            set
            {
                if (value != this.m_CellWidth)
                {
                    this.m_CellWidth = value;
                    this.OnPropertyChanged("CellWidth");
                }
            }
        }

        public double CellHeight
        {
            get { return this.m_CellHeight; }
            set
            {
                if (value != this.m_CellHeight)
                {
                    this.m_CellHeight = value;
                    this.OnPropertyChanged("CellHeight");
                }
            }
        }

        public int Columns
        {
            get { return this.m_Columns; }
        }

        public int Rows
        {
            get { return this.m_Rows; }
        }

        /// <summary>
        /// Every cell of the grid row by row, placeholders included, so that X = index % Columns
        /// and Y = index / Columns.
        /// </summary>
        public IList<CrossWordChar> Cells
        {
            get { return this.m_Cells; }
        }

        /// <summary>
        /// The placed words in the order they were placed.
        /// </summary>
        public IList<CrossWordItem> Words
        {
            get { return this.m_Words; }
        }

        /// <summary>
        /// The across words by Number.
        /// </summary>
        public IList<CrossWordItem> HorizontalWords
        {
            get { return this.m_HorizontalWords; }
        }

        /// <summary>
        /// The down words by Number.
        /// </summary>
        public IList<CrossWordItem> VerticalWords
        {
            get { return this.m_VerticalWords; }
        }

        /// <summary>
        /// The word the typing follows; set by CrossWordItem.SetAsCurrentWord.
        /// </summary>
        public CrossWordItem CurrentWord
        {
            get { return this.m_CurrentWord; }
        }

        /// <summary>
        /// The cells for CrossWordVw; its current item is the cell that has the focus.
        /// </summary>
        public CollectionViewSource Characters
        {
            get
            {
                if (this.m_Characters == null)
                {
                    CollectionViewSource cvs = new CollectionViewSource();
                    cvs.Source = this.m_Cells;
                    this.m_Characters = cvs;
                }
                return (CollectionViewSource)this.m_Characters;
            }
        }

        /// <summary>
        /// The upper-cased word when it can go in a crossword (only letters, MinWordLength to
        /// MaxWordLength of them, surrounding blanks ignored); otherwise null.
        /// </summary>
        public static string NormalizeWord(string word)
        {
            if (word == null)
            {
                return null;
            }
            string w = word.Trim().ToUpperInvariant();
            if (w.Length < MinWordLength || w.Length > MaxWordLength)
            {
                return null;
            }
            foreach (char c in w)
            {
                if (!char.IsLetter(c))
                {
                    return null;
                }
            }
            return w;
        }

        /// <summary>
        /// Places up to maxWords of the candidates and builds the grid; returns how many were
        /// placed. The longest candidate goes across first; each other one, in the given order,
        /// takes the placement crossing the most placed words (then the one that keeps the grid
        /// smallest), perpendicular to the word it crosses and sharing its letter there, where it
        /// overlaps no different letter, touches no other word side by side or end to end, and
        /// keeps the grid within the maximum size. Candidates that found no place get a second pass;
        /// those that still don't fit, are not made of letters, or repeat a placed word are
        /// dropped. Then the grid is cut to the cells used and the word starts are numbered row by
        /// row.
        /// </summary>
        public int Compose(IEnumerable<CrossWordItem> candidates, int maxWords)
        {
            this.m_Grid = new Dictionary<long, CrossWordChar>();
            this.m_Cells.Clear();
            this.m_Words.Clear();
            this.m_HorizontalWords.Clear();
            this.m_VerticalWords.Clear();
            this.m_CurrentWord = null;
            this.m_SelectedChar = null;

            List<CrossWordItem> pending = new List<CrossWordItem>();
            CrossWordItem first = null;
            foreach (CrossWordItem item in candidates)
            {
                if (item == null || NormalizeWord(item.Word) != item.Word || item.Word.Length > this.m_MaxSize)
                {
                    continue;
                }
                pending.Add(item);
                if (first == null || item.Word.Length > first.Word.Length)
                {
                    first = item;
                }
            }

            if (first != null && maxWords > 0)
            {
                pending.Remove(first);
                this.PlaceWord(first, 0, 0, CrossWordOrientation.HORIZONTAL);
                for (int pass = 0; pass < 2; pass++)
                {
                    List<CrossWordItem> notPlaced = new List<CrossWordItem>();
                    foreach (CrossWordItem item in pending)
                    {
                        if (this.m_Words.Count >= maxWords)
                        {
                            break;
                        }
                        if (this.IsPlaced(item))
                        {
                            continue;
                        }
                        if (!this.TryPlaceCrossing(item))
                        {
                            notPlaced.Add(item);
                        }
                    }
                    pending = notPlaced;
                }
            }

            this.BuildGrid();
            this.m_Grid = null;
            return this.m_Words.Count;
        }

        /// <summary>
        /// Checks every word and marks the cells whose typed letter is wrong; returns the words
        /// that are not right, empty cells counting as wrong.
        /// </summary>
        public IList<CrossWordItem> Check()
        {
            foreach (CrossWordChar c in this.m_Cells)
            {
                if (!c.PlaceHolder)
                {
                    c.IsWrong = c.Letter.Length > 0 && !c.IsRight;
                }
            }
            List<CrossWordItem> wrong = new List<CrossWordItem>();
            foreach (CrossWordItem item in this.m_Words)
            {
                if (!item.Check())
                {
                    wrong.Add(item);
                }
            }
            return wrong;
        }

        internal void SetCurrentWord(CrossWordItem item)
        {
            if (item != this.m_CurrentWord)
            {
                CrossWordItem previous = this.m_CurrentWord;
                this.m_CurrentWord = item;
                if (previous != null)
                {
                    previous.IsCurrent = false;
                    foreach (CrossWordChar c in previous.Chars)
                    {
                        c.OnCurrentWordChanged();
                    }
                }
                if (item != null)
                {
                    item.IsCurrent = true;
                    foreach (CrossWordChar c in item.Chars)
                    {
                        c.OnCurrentWordChanged();
                    }
                }
                this.OnPropertyChanged("CurrentWord");
            }
        }

        /// <summary>
        /// Called by a cell being selected: the cell selected before is cleared.
        /// </summary>
        internal void OnCharSelected(CrossWordChar c)
        {
            if (this.m_SelectedChar != null && this.m_SelectedChar != c)
            {
                this.m_SelectedChar.IsSelected = false;
            }
            this.m_SelectedChar = c;
        }

        private bool IsPlaced(CrossWordItem item)
        {
            foreach (CrossWordItem w in this.m_Words)
            {
                if (w == item || w.Word == item.Word)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tries every letter of the word against every placed cell that only one word passes
        /// through and has the same letter, perpendicular to that word, and places the word at the
        /// best valid start.
        /// </summary>
        private bool TryPlaceCrossing(CrossWordItem item)
        {
            string word = item.Word;
            bool found = false;
            int bestX = 0, bestY = 0, bestCrossings = 0;
            long bestArea = 0;
            CrossWordOrientation bestOrientation = CrossWordOrientation.HORIZONTAL;

            foreach (CrossWordItem placed in this.m_Words)
            {
                CrossWordOrientation orientation = placed.Orientation == CrossWordOrientation.HORIZONTAL
                    ? CrossWordOrientation.VERTICAL : CrossWordOrientation.HORIZONTAL;
                int dx = orientation == CrossWordOrientation.HORIZONTAL ? 1 : 0;
                int dy = 1 - dx;
                foreach (CrossWordChar cell in placed.Chars)
                {
                    if (cell.Words.Count > 1)
                    {
                        continue;
                    }
                    for (int i = 0; i < word.Length; i++)
                    {
                        if (word[i] != cell.RightLetter)
                        {
                            continue;
                        }
                        int x = cell.X - i * dx;
                        int y = cell.Y - i * dy;
                        int crossings;
                        long area;
                        if (this.CanPlace(word, x, y, orientation, out crossings, out area)
                            && crossings > 0
                            && (!found || crossings > bestCrossings || (crossings == bestCrossings && area < bestArea)))
                        {
                            found = true;
                            bestX = x;
                            bestY = y;
                            bestOrientation = orientation;
                            bestCrossings = crossings;
                            bestArea = area;
                        }
                    }
                }
            }

            if (found)
            {
                this.PlaceWord(item, bestX, bestY, bestOrientation);
            }
            return found;
        }

        /// <summary>
        /// Whether the word fits with its first letter at (x, y): the cells before its start and
        /// after its end are free; every occupied cell on its way holds the same letter and
        /// belongs to no word of the same orientation (that cell is a crossing); every free cell
        /// on its way has free neighbours on both sides across the word; and the grid stays
        /// within the maximum size. Also gives the number of crossings and the area of the grid after
        /// placing.
        /// </summary>
        private bool CanPlace(string word, int x, int y, CrossWordOrientation orientation, out int crossings, out long area)
        {
            crossings = 0;
            area = 0;
            int dx = orientation == CrossWordOrientation.HORIZONTAL ? 1 : 0;
            int dy = 1 - dx;
            int endX = x + (word.Length - 1) * dx;
            int endY = y + (word.Length - 1) * dy;

            int minX = System.Math.Min(this.m_MinX, x);
            int minY = System.Math.Min(this.m_MinY, y);
            int maxX = System.Math.Max(this.m_MaxX, endX);
            int maxY = System.Math.Max(this.m_MaxY, endY);
            if (maxX - minX + 1 > this.m_MaxSize || maxY - minY + 1 > this.m_MaxSize)
            {
                return false;
            }

            if (this.m_Grid.ContainsKey(Key(x - dx, y - dy)) || this.m_Grid.ContainsKey(Key(endX + dx, endY + dy)))
            {
                return false;
            }

            for (int i = 0; i < word.Length; i++)
            {
                int cx = x + i * dx;
                int cy = y + i * dy;
                CrossWordChar cell;
                if (this.m_Grid.TryGetValue(Key(cx, cy), out cell))
                {
                    if (cell.RightLetter != word[i])
                    {
                        return false;
                    }
                    foreach (CrossWordItem w in cell.Words)
                    {
                        if (w.Orientation == orientation)
                        {
                            return false;
                        }
                    }
                    crossings++;
                }
                else if (this.m_Grid.ContainsKey(Key(cx + dy, cy + dx)) || this.m_Grid.ContainsKey(Key(cx - dy, cy - dx)))
                {
                    return false;
                }
            }

            area = (long)(maxX - minX + 1) * (maxY - minY + 1);
            return true;
        }

        private void PlaceWord(CrossWordItem item, int x, int y, CrossWordOrientation orientation)
        {
            int dx = orientation == CrossWordOrientation.HORIZONTAL ? 1 : 0;
            int dy = 1 - dx;
            item.Parent = this;
            item.Orientation = orientation;
            item.X = x;
            item.Y = y;
            item.Number = 0;
            item.Chars.Clear();
            for (int i = 0; i < item.Word.Length; i++)
            {
                int cx = x + i * dx;
                int cy = y + i * dy;
                CrossWordChar cell;
                if (!this.m_Grid.TryGetValue(Key(cx, cy), out cell))
                {
                    cell = new CrossWordChar(this, cx, cy, item.Word[i]);
                    this.m_Grid.Add(Key(cx, cy), cell);
                }
                cell.Words.Add(item);
                item.Chars.Add(cell);
            }

            if (this.m_Words.Count == 0)
            {
                this.m_MinX = x;
                this.m_MinY = y;
                this.m_MaxX = x;
                this.m_MaxY = y;
            }
            this.m_MinX = System.Math.Min(this.m_MinX, x);
            this.m_MinY = System.Math.Min(this.m_MinY, y);
            this.m_MaxX = System.Math.Max(this.m_MaxX, x + (item.Word.Length - 1) * dx);
            this.m_MaxY = System.Math.Max(this.m_MaxY, y + (item.Word.Length - 1) * dy);
            this.m_Words.Add(item);
        }

        /// <summary>
        /// Moves the used cells to start at (0, 0), fills the rest of the rectangle with
        /// placeholders and numbers the word starts row by row, left to right.
        /// </summary>
        private void BuildGrid()
        {
            if (this.m_Words.Count == 0)
            {
                this.m_Columns = 0;
                this.m_Rows = 0;
                return;
            }
            this.m_Columns = this.m_MaxX - this.m_MinX + 1;
            this.m_Rows = this.m_MaxY - this.m_MinY + 1;

            for (int y = this.m_MinY; y <= this.m_MaxY; y++)
            {
                for (int x = this.m_MinX; x <= this.m_MaxX; x++)
                {
                    CrossWordChar cell;
                    if (this.m_Grid.TryGetValue(Key(x, y), out cell))
                    {
                        cell.X = x - this.m_MinX;
                        cell.Y = y - this.m_MinY;
                    }
                    else
                    {
                        cell = new CrossWordChar(this, x - this.m_MinX, y - this.m_MinY);
                    }
                    this.m_Cells.Add(cell);
                }
            }

            int number = 0;
            foreach (CrossWordChar cell in this.m_Cells)
            {
                bool starts = false;
                foreach (CrossWordItem w in cell.Words)
                {
                    if (w.Chars[0] == cell)
                    {
                        if (!starts)
                        {
                            starts = true;
                            number++;
                            cell.Ordinal = number.ToString();
                        }
                        w.Number = number;
                        w.X = cell.X;
                        w.Y = cell.Y;
                        if (w.Orientation == CrossWordOrientation.HORIZONTAL)
                        {
                            this.m_HorizontalWords.Add(w);
                        }
                        else
                        {
                            this.m_VerticalWords.Add(w);
                        }
                    }
                }
            }
        }

        private static long Key(int x, int y)
        {
            return ((long)x << 32) ^ (uint)y;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
