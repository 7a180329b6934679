/*
 * Turns a language pair into a lazily loaded tree node: the two language ids name its table, and
 * the first expansion reads that table's distinct initial letters into FirstLetterDictionary
 * children, each of which is itself lazily loaded.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.OleDb;
using System.Reflection;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// The vocabulary of a language pair, stored in the table vv{L}_{R}; its children group the
    /// words by first letter.
    /// </summary>
    [Serializable]
    public class Dictionary : ResourceBase
    {
        private int firstLanguageId;
        private int secondLanguageId;

        public Dictionary(ResourceBase _parent, bool lazyLoadChildren)
            : base(_parent, lazyLoadChildren)
        {
        }

        /// <summary>
        /// Languages 1 and 3 give "vv1_3".
        /// </summary>
        public string DataTableName
        {
            // The ids are joined as they are, so the name changes as soon as either id is set; the
            // result is also pasted straight into the query text of LoadChildren.
            get
            {
                return "vv" + FirstLanguageId.ToString() + "_" + SecondLanguageId.ToString();
            }
        }

        public int FirstLanguageId
        {
            get { return firstLanguageId; }
            set
            {
                if (firstLanguageId != value)
                {
                    firstLanguageId = value;
                    OnPropertyChanged("FirstLanguageId");
                }
            }
        }

        public int SecondLanguageId
        {
            get { return secondLanguageId; }
            set
            {
                if (secondLanguageId != value)
                {
                    secondLanguageId = value;
                    OnPropertyChanged("SecondLanguageId");
                }
            }
        }

        /// <summary>
        /// One FirstLetterDictionary per first letter of the words that have a translation, in
        /// alphabetical order.
        /// </summary>
        protected override void LoadChildren()
        {
            // Runs from ResourceBase.IsExpanded once the placeholder child has been taken out, so
            // the letters are added after it is gone.
            try
            {
                using (new WpfHourGlass())
                {
                    if (!IsNew)
                    {
                        App.ResConnection.Open();
                        // Trimming before Left skips leading spaces, so '  ant' and 'apple' both
                        // give 'a', which Distinct returns once; rows whose vv2 is null or empty
                        // add no letter.
                        OleDbDataReader dr = Util.GetResDataReader("Select Distinct Left(Trim(vv),1) as Letter From " + DataTableName +
                            " Where (Not vv2 is null and Len(vv2) > 0) Order By Left(Trim(vv),1)", null);
                        while (dr.Read())
                        {
                            // Made with lazyLoadChildren true, so each letter node holds a
                            // placeholder and shows as expandable until it is first opened.
                            FirstLetterDictionary fItem = new FirstLetterDictionary(this, true);
                            fItem.Letter = dr.GetString(0);
                            fItem.Parent = this;
                            ((ObservableCollection<ResourceBase>)Children.SourceCollection).Add(fItem);
                        }
                        dr.Close();
                        App.ResConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
            }
            finally
            {
                // Closes the connection when a failure left it open; on the normal path it was
                // already closed above.
                if (App.ResConnection.State == ConnectionState.Open) App.ResConnection.Close();
            }
        }
    }
}
