using System.Collections.Generic;
using System.ComponentModel;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// One cell of a crossword: the letter it should hold, the letter typed in it and the one or
    /// two words that pass through it. A placeholder cell belongs to no word and only fills the
    /// grid.
    /// </summary>
    public class CrossWordChar : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private CrossWord m_Parent;
        private int m_X;
        private int m_Y;
        private bool m_PlaceHolder;
        private char m_RightLetter;
        private string m_Letter = "";
        private string m_Ordinal = "";
        private bool m_IsSelected;
        private bool m_IsWrong;
        private List<CrossWordItem> m_Words = new List<CrossWordItem>();

        /// <summary>
        /// A cell of a word. X and Y are grid columns and rows, counted from 0.
        /// </summary>
        public CrossWordChar(CrossWord parent, int x, int y, char rightLetter)
        {
            this.m_Parent = parent;
            this.m_X = x;
            this.m_Y = y;
            this.m_RightLetter = rightLetter;
        }

        /// <summary>
        /// A placeholder cell, which belongs to no word.
        /// </summary>
        public CrossWordChar(CrossWord parent, int x, int y)
            : this(parent, x, y, ' ')
        {
            this.m_PlaceHolder = true;
        }

        public CrossWord Parent
        {
            get { return this.m_Parent; }
        }

        public int X
        {
            get { return this.m_X; }
            internal set { this.m_X = value; }
        }

        public int Y
        {
            get { return this.m_Y; }
            internal set { this.m_Y = value; }
        }

        public bool PlaceHolder
        {
            get { return this.m_PlaceHolder; }
        }

        /// <summary>
        /// The words through this cell in the order they were placed: one, or two at a crossing
        /// (one across and one down). Empty for a placeholder.
        /// </summary>
        public IList<CrossWordItem> Words
        {
            get { return this.m_Words; }
        }

        public char RightLetter
        {
            get { return this.m_RightLetter; }
        }

        /// <summary>
        /// The typed letter, upper-cased; only its first character is kept and null becomes "".
        /// Typing a letter into a cell of the current word selects that word's next cell, which
        /// moves the focus there.
        /// </summary>
        public string Letter
        {
            get { return this.m_Letter; }
            set
            {
                string letter = (value ?? "").Trim();
                if (letter.Length > 1)
                {
                    letter = letter.Substring(0, 1);
                }
                letter = letter.ToUpperInvariant();
                if (letter != this.m_Letter)
                {
                    this.m_Letter = letter;
                    this.OnPropertyChanged("Letter");
                    // A changed letter is no longer the one the last check found wrong.
                    this.IsWrong = false;
                    if (letter.Length > 0 && this.m_Parent != null && this.m_Parent.CurrentWord != null)
                    {
                        CrossWordChar next = this.m_Parent.CurrentWord.NextChar(this);
                        if (next != null)
                        {
                            next.IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The number of the word or words that start here, as shown in the cell; "" elsewhere.
        /// </summary>
        public string Ordinal
        {
            get { return this.m_Ordinal; }
            internal set
            {
                if (value != this.m_Ordinal)
                {
                    this.m_Ordinal = value;
                    this.OnPropertyChanged("Ordinal");
                }
            }
        }

        /// <summary>
        /// Setting true asks the view to focus the cell, so it is raised again even when it was
        /// already true (a clue picked twice still moves the focus), and it clears the cell that
        /// was selected before.
        /// </summary>
        public bool IsSelected
        {
            get { return this.m_IsSelected; }
            set
            {
                if (value)
                {
                    if (this.m_Parent != null)
                    {
                        this.m_Parent.OnCharSelected(this);
                    }
                    this.m_IsSelected = true;
                    this.OnPropertyChanged("IsSelected");
                }
                else if (this.m_IsSelected)
                {
                    this.m_IsSelected = false;
                    this.OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// True when the last check found a typed letter different from RightLetter.
        /// </summary>
        public bool IsWrong
        {
            get { return this.m_IsWrong; }
            internal set
            {
                if (value != this.m_IsWrong)
                {
                    this.m_IsWrong = value;
                    this.OnPropertyChanged("IsWrong");
                }
            }
        }

        /// <summary>
        /// True when one of the cell's words is the crossword's CurrentWord.
        /// </summary>
        public bool IsInCurrentWord
        {
            get
            {
                return this.m_Parent != null && this.m_Parent.CurrentWord != null
                    && this.m_Words.Contains(this.m_Parent.CurrentWord);
            }
        }

        /// <summary>
        /// True when the typed letter is the right one; a placeholder is always right.
        /// </summary>
        public bool IsRight
        {
            get
            {
                return this.m_PlaceHolder
                    || (this.m_Letter.Length == 1 && this.m_Letter[0] == this.m_RightLetter);
            }
        }

        /// <summary>
        /// Called by the crossword when the current word changes to or from one of this cell's
        /// words.
        /// </summary>
        internal void OnCurrentWordChanged()
        {
            this.OnPropertyChanged("IsInCurrentWord");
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
