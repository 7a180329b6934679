/*
 * Holds one vocabulary row as a resource node: the word, its translation and the Sys flag, each
 * raising a change notification only when set to a different value.
 */
using System;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// One word of a vocabulary table vv{L}_{R} with its translation; Sys marks the rows that came
    /// with the program.
    /// </summary>
    [Serializable]
    public class DictionaryItemResource : ResourceBase
    {
        private string word;
        private string translation;
        /// <summary>
        /// Sys is serialized with the node like word and translation, since none of these fields is
        /// marked NonSerialized.
        /// </summary>
        private bool sys;

        public DictionaryItemResource(ResourceBase _parent, bool lazyLoadChildren)
            : base(_parent, lazyLoadChildren)
        {
        }

        public string Word
        {
            get { return word; }
            set
            {
                // Strings compare by value here, so assigning an equal string raises nothing.
                if (word != value)
                {
                    word = value;
                    OnPropertyChanged("Word");
                }
            }
        }

        public string Translation
        {
            get { return translation; }
            set
            {
                if (translation != value)
                {
                    translation = value;
                    OnPropertyChanged("Translation");
                }
            }
        }

        public bool Sys
        {
            get { return sys; }
            set
            {
                if (sys != value)
                {
                    sys = value;
                    OnPropertyChanged("Sys");
                }
            }
        }
    }
}
