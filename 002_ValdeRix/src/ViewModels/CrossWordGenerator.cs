using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using ValdeRix.Commands;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// The crossword window: the choice of a vocabulary, a crossword drawn from it and the check
    /// of the answers, whose wrong words are recorded in table EC of the user database.
    /// </summary>
    public class CrossWordGenerator : ViewModelBase, IClosingNotifiable
    {
        /// <summary>
        /// At most this many words are placed in a crossword, in a grid of at most GridSize
        /// columns and rows; CandidateCount usable words are drawn for it.
        /// </summary>
        public const int MaxWords = 15;
        public const int GridSize = 15;
        const int CandidateCount = 80;

        private ObservableCollection<SubjectPair> m_SubjectPairs;
        private ListCollectionView subjects;
        private bool m_SubjectsLoaded;
        private RelayCommand commandGenerate;
        private RelayCommand commandCheck;
        private CrossWord m_CrossWord;
        private int m_IdII;
        private string m_Result = "";

        /// <summary>
        /// Subjects sorts by Subject1, then Subject2, and is read from the database on first use.
        /// Only crosswords of language pairs are made, the type the program passes.
        /// </summary>
        public CrossWordGenerator(CrowssWordType type)
            : base()
        {
            this.commandGenerate = new RelayCommand(this.CommandGenerate_Executed);
            this.commandCheck = new RelayCommand(this.CommandCheck_Executed, this.CanExecute_CommandCheck);
            this.m_SubjectPairs = new ObservableCollection<SubjectPair>();
            this.subjects = new ListCollectionView(this.m_SubjectPairs);
            this.subjects.SortDescriptions.Add(new SortDescription("Subject1", ListSortDirection.Ascending));
            this.subjects.SortDescriptions.Add(new SortDescription("Subject2", ListSortDirection.Ascending));
        }

        #region Propriedades Bindables

        public string TextoEscolha
        {
            get { return "_Escolha o par de idiomas para a cruzada:"; }
        }

        /// <summary>
        /// The vocabularies (ii pairs, each with its table vv{IdL}_{IdR}) whose both sides are
        /// translation languages. Loaded once.
        /// </summary>
        public ListCollectionView Subjects
        {
            get
            {
                if (!this.m_SubjectsLoaded)
                {
                    this.m_SubjectsLoaded = true;
                    OleDbDataReader reader = null;
                    App.ResConnection.Open();
                    try
                    {
                        string texto = "Select L1.IdL1, L1.Language1,L2.IdL2, L2.Language2 From " +
                                "(Select i.Id, K.Id As IdL1, K.dd As Language1 From KKK as K, ii as i Where K.IsTranslation=True And K.Id = i.IdL) As L1," +
                                " (Select i.Id,K.Id As IdL2, K.dd As Language2 From KKK as K, ii as i Where K.IsTranslation=True And K.Id = i.IdR) As L2 " +
                                "Where L1.Id = L2.Id";
                        reader = Util.GetResDataReader(texto, null);
                        while (reader.Read())
                        {
                            SubjectPair subjectPair = new SubjectPair();
                            subjectPair.Subject1 = reader.GetString(reader.GetOrdinal("Language1"));
                            subjectPair.IdSubject1 = reader.GetInt32(reader.GetOrdinal("IdL1"));
                            subjectPair.Subject2 = reader.GetString(reader.GetOrdinal("Language2"));
                            subjectPair.IdSubject2 = reader.GetInt32(reader.GetOrdinal("IdL2"));
                            this.m_SubjectPairs.Add(subjectPair);
                        }
                        reader.Close();
                    }
                    catch (Exception err)
                    {
                        Util.ThrowProcError(err, MethodInfo.GetCurrentMethod());
                    }
                    finally
                    {
                        if (reader != null && !reader.IsClosed)
                        {
                            reader.Close();
                        }
                        if (App.ResConnection.State == ConnectionState.Open)
                        {
                            App.ResConnection.Close();
                        }
                    }
                }
                return this.subjects;
            }
        }

        /// <summary>
        /// The crossword shown; null until one is generated.
        /// </summary>
        public CrossWord CrossWord
        {
            get { return this.m_CrossWord; }
            private set
            {
                if (value != this.m_CrossWord)
                {
                    this.m_CrossWord = value;
                    this.OnPropertyChanged("CrossWord");
                }
            }
        }

        /// <summary>
        /// The outcome of the last check, for the user.
        /// </summary>
        public string Result
        {
            get { return this.m_Result; }
            private set
            {
                if (value != this.m_Result)
                {
                    this.m_Result = value;
                    this.OnPropertyChanged("Result");
                }
            }
        }

        public RelayCommand CommandGenerate
        {
            get { return this.commandGenerate; }
        }

        public RelayCommand CommandCheck
        {
            get { return this.commandCheck; }
        }

        #endregion

        #region Commands

        void CommandGenerate_Executed(object parameter)
        {
            try
            {
                // As in IdiomTestList, list playback is stopped while the stock database is read
                // and restarted in finally, unless the user had stopped it.
                App.MainModel.MessageListsExhibitor.StopPlayingLists(false);
                Util.DoEvents();

                using (new WpfHourGlass())
                {
                    this.MontaCruzada();
                }
            }
            catch (Exception err)
            {
                Util.ShowEventHandlerError(err, MethodInfo.GetCurrentMethod());
            }
            finally
            {
                if (!App.MainModel.MessageListsExhibitor.ExhibitionStoppedByUser)
                    App.MainModel.MessageListsExhibitor.PlayLists();
            }
        }

        /// <summary>
        /// Marks the wrong cells and words, shows the score and records the wrong words.
        /// </summary>
        void CommandCheck_Executed(object parameter)
        {
            try
            {
                IList<CrossWordItem> wrong = this.CrossWord.Check();
                int total = this.CrossWord.Words.Count;
                if (wrong.Count == 0)
                {
                    this.Result = "Parabéns! As " + total.ToString() + " palavras estão certas.";
                }
                else
                {
                    this.Result = "Acertos: " + (total - wrong.Count).ToString() + " de " + total.ToString()
                        + " palavras. As erradas estão marcadas.";
                }
                // Errors are recorded here, at each check, because a check is when the program
                // learns which words are wrong (empty ones included, as IdiomTestList counts
                // unanswered items); a word already in EC for this pair is not added again, and
                // closing the window records nothing.
                this.SaveErrors(wrong);
            }
            catch (Exception err)
            {
                Util.ShowEventHandlerError(err, MethodInfo.GetCurrentMethod());
            }
        }

        bool CanExecute_CommandCheck(object parameter)
        {
            return this.CrossWord != null && this.CrossWord.Words.Count > 0;
        }

        #endregion

        #region IClosingNotifiable

        /// <summary>
        /// Errors were recorded at each check, so closing only lets go of the crossword.
        /// </summary>
        public void OnWindowClosing(Window w)
        {
            this.CrossWord = null;
        }

        #endregion

        /// <summary>
        /// Draws words at random from the chosen pair's vv table (words of letters only with a
        /// translation; the decrypted translation is the clue) and composes a new crossword of
        /// them.
        /// </summary>
        void MontaCruzada()
        {
            SubjectPair subjectPair = this.Subjects.CurrentItem as SubjectPair;
            if (subjectPair == null)
            {
                Util.MessageBox("Selecione o par de idiomas para a cruzada.",
                    App.AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.Cancel, MessageBoxOptions.None);
                return;
            }

            List<CrossWordItem> candidates = new List<CrossWordItem>();
            int idII = 0;
            OleDbDataReader reader = null;
            try
            {
                App.ResConnection.Open();
                // The ii row of the pair is the Idii of the errors recorded in EC.
                OleDbCommand cmd = new OleDbCommand("SELECT Id FROM ii WHERE IdL = ? AND IdR = ?", App.ResConnection);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("IdL", subjectPair.IdSubject1);
                cmd.Parameters.AddWithValue("IdR", subjectPair.IdSubject2);
                object id = cmd.ExecuteScalar();
                if (id == null || id == DBNull.Value)
                {
                    throw new LocalHandledException("O vocabulário escolhido não foi encontrado.");
                }
                idII = Convert.ToInt32(id);

                // Languages 3 and 7 give "vv3_7". Only words with a translation and of a usable
                // length are read, in the random order the program uses elsewhere.
                string tableName = "vv" + subjectPair.IdSubject1.ToString() + "_" + subjectPair.IdSubject2.ToString();
                cmd = new OleDbCommand("SELECT TOP 300 Id, vv, vv2 FROM [" + tableName + "] WHERE (Not vv2 Is Null And Len(vv2) > 0)"
                    + " And Len(Trim(vv)) Between ? And ? ORDER BY rnd(INT(NOW*Id)-NOW*Id)", App.ResConnection);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.AddWithValue("MinLength", CrossWord.MinWordLength);
                cmd.Parameters.AddWithValue("MaxLength", CrossWord.MaxWordLength);
                reader = cmd.ExecuteReader();
                while (candidates.Count < CandidateCount && reader.Read())
                {
                    if (reader.IsDBNull(1))
                    {
                        continue;
                    }
                    string word = CrossWord.NormalizeWord(reader.GetString(1));
                    if (word == null)
                    {
                        continue;
                    }
                    string clue = Util.DecryptUTF8Bytes(Util.GetLongBinaryValue(reader, 2)).Trim();
                    if (clue.Length == 0)
                    {
                        continue;
                    }
                    candidates.Add(new CrossWordItem(reader.GetInt32(0), word, clue));
                }
                reader.Close();
            }
            catch (Exception err)
            {
                Util.ThrowProcError(err, MethodInfo.GetCurrentMethod());
            }
            finally
            {
                if (reader != null && !reader.IsClosed)
                {
                    reader.Close();
                }
                if (App.ResConnection.State == ConnectionState.Open)
                {
                    App.ResConnection.Close();
                }
            }

            CrossWord crossWord = new CrossWord(GridSize);
            if (crossWord.Compose(candidates, MaxWords) < 2)
            {
                throw new LocalHandledException("Não há palavras suficientes neste vocabulário para montar uma cruzada.");
            }
            this.m_IdII = idII;
            this.Result = "";
            this.CrossWord = crossWord;
            // CommandCheck becomes available now.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Adds a row (Idii, Idvv) to EC for each wrong word that has none yet.
        /// </summary>
        void SaveErrors(IList<CrossWordItem> wrong)
        {
            if (wrong.Count == 0)
            {
                return;
            }
            try
            {
                App.Connection.Open();
                OleDbCommand cmdCount = new OleDbCommand("SELECT Count(*) FROM EC WHERE Idii = ? AND Idvv = ?", App.Connection);
                cmdCount.CommandType = CommandType.Text;
                OleDbCommand cmdInsert = new OleDbCommand("INSERT INTO EC (Idii, Idvv) VALUES (?, ?)", App.Connection);
                cmdInsert.CommandType = CommandType.Text;
                foreach (CrossWordItem item in wrong)
                {
                    cmdCount.Parameters.Clear();
                    cmdCount.Parameters.AddWithValue("Idii", this.m_IdII);
                    cmdCount.Parameters.AddWithValue("Idvv", item.Id);
                    if (Convert.ToInt32(cmdCount.ExecuteScalar()) == 0)
                    {
                        cmdInsert.Parameters.Clear();
                        cmdInsert.Parameters.AddWithValue("Idii", this.m_IdII);
                        cmdInsert.Parameters.AddWithValue("Idvv", item.Id);
                        if (cmdInsert.ExecuteNonQuery() == 0)
                        {
                            throw new LocalHandledException("Erro no salvamento dos erros da cruzada.");
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Util.ThrowProcError(err, MethodInfo.GetCurrentMethod());
            }
            finally
            {
                if (App.Connection.State == ConnectionState.Open)
                {
                    App.Connection.Close();
                }
            }
        }
    }
}
