using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// One word of a crossword: the answer, its clue, where it lies in the grid and whether the
    /// last check found it right.
    /// </summary>
    public class CrossWordItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private int m_Id;
        private string m_Word;
        private string m_Clue;
        private CrossWord m_Parent;
        private CrossWordOrientation m_Orientation;
        private int m_X;
        private int m_Y;
        private int m_Number;
        private bool m_IsCurrent;
        private bool m_IsChecked;
        private bool m_IsRight;
        private List<CrossWordChar> m_Chars = new List<CrossWordChar>();
        // The ListCollectionView over m_Chars, made on first read of OrderedChars. It is held as
        // object so that the word and its placement do not need WPF until a view asks for it.
        private object m_OrderedChars;

        /// <summary>
        /// A word to place. The id is the word's row Id in its vv table; the word is kept
        /// upper-cased.
        /// </summary>
        public CrossWordItem(int id, string word, string clue)
        {
            this.m_Id = id;
            this.m_Word = (word ?? "").ToUpperInvariant();
            this.m_Clue = clue ?? "";
        }

        public int Id
        {
            get { return this.m_Id; }
        }

        /// <summary>
        /// The answer, upper-cased.
        /// </summary>
        public string Word
        {
            get { return this.m_Word; }
        }

        public string Clue
        {
            get { return this.m_Clue; }
        }

        /// <summary>
        /// The crossword the word was placed in; null while it is only a candidate.
        /// </summary>
        public CrossWord Parent
        {
            get { return this.m_Parent; }
            internal set { this.m_Parent = value; }
        }

        public CrossWordOrientation Orientation
        {
            get { return this.m_Orientation; }
            internal set { this.m_Orientation = value; }
        }

        /// <summary>
        /// Column of the first letter.
        /// </summary>
        public int X
        {
            get { return this.m_X; }
            internal set { this.m_X = value; }
        }

        /// <summary>
        /// Row of the first letter.
        /// </summary>
        public int Y
        {
            get { return this.m_Y; }
            internal set { this.m_Y = value; }
        }

        /// <summary>
        /// The number shown in the first cell and before the clue. An across and a down word that
        /// start in the same cell share it.
        /// </summary>
        public int Number
        {
            get { return this.m_Number; }
            internal set
            {
                if (value != this.m_Number)
                {
                    this.m_Number = value;
                    this.OnPropertyChanged("Number");
                }
            }
        }

        /// <summary>
        /// The cells of the word, first letter first.
        /// </summary>
        public IList<CrossWordChar> Chars
        {
            get { return this.m_Chars; }
        }

        /// <summary>
        /// The same cells as a view; CrossWordVw selects its first item when the clue is picked.
        /// </summary>
        public ListCollectionView OrderedChars
        {
            get
            {
                if (this.m_OrderedChars == null)
                {
                    this.m_OrderedChars = new ListCollectionView(this.m_Chars);
                }
                return (ListCollectionView)this.m_OrderedChars;
            }
        }

        /// <summary>
        /// True while this is the crossword's CurrentWord.
        /// </summary>
        public bool IsCurrent
        {
            get { return this.m_IsCurrent; }
            internal set
            {
                if (value != this.m_IsCurrent)
                {
                    this.m_IsCurrent = value;
                    this.OnPropertyChanged("IsCurrent");
                }
            }
        }

        /// <summary>
        /// True once the word has been checked.
        /// </summary>
        public bool IsChecked
        {
            get { return this.m_IsChecked; }
            private set
            {
                if (value != this.m_IsChecked)
                {
                    this.m_IsChecked = value;
                    this.OnPropertyChanged("IsChecked");
                }
            }
        }

        /// <summary>
        /// The result of the last check: every cell holds its right letter.
        /// </summary>
        public bool IsRight
        {
            get { return this.m_IsRight; }
            private set
            {
                if (value != this.m_IsRight)
                {
                    this.m_IsRight = value;
                    this.OnPropertyChanged("IsRight");
                }
            }
        }

        /// <summary>
        /// Makes this the word the typing follows.
        /// </summary>
        public void SetAsCurrentWord()
        {
            if (this.m_Parent != null)
            {
                this.m_Parent.SetCurrentWord(this);
            }
        }

        /// <summary>
        /// Checks the typed letters against the word; an empty cell makes the word wrong.
        /// </summary>
        public bool Check()
        {
            bool right = this.m_Chars.Count > 0;
            foreach (CrossWordChar c in this.m_Chars)
            {
                if (!c.IsRight)
                {
                    right = false;
                }
            }
            this.IsRight = right;
            this.IsChecked = true;
            return right;
        }

        /// <summary>
        /// The cell after c in this word, or null when c is the last one or not in the word.
        /// </summary>
        internal CrossWordChar NextChar(CrossWordChar c)
        {
            int i = this.m_Chars.IndexOf(c);
            if (i >= 0 && i < this.m_Chars.Count - 1)
            {
                return this.m_Chars[i + 1];
            }
            return null;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public override string ToString()
        {
            return this.m_Number.ToString() + ". " + this.m_Clue;
        }
    }
}
