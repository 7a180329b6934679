/*
 * Builds and scores a test of at most 20 IdiomTest items for the subject pair selected in
 * Subjects, and keeps an error history for that pair in the ET table. The generate command runs
 * MontaExercicios. It copies the work database to a temporary file and stages a random selection
 * there. The selection mixes items whose recorded error date is older than the configured return
 * delay with fresh items, and the staged rows are then loaded into this collection. The
 * show-results command can record the wrong answers, then deletes the ET rows of the right answers
 * and switches every item into results mode. Each database step opens the shared App.ResConnection
 * and closes it in a finally block.
 */
using System;
using System.ComponentModel;
using System.Data.OleDb;
using System.IO;
using System.Windows.Data;
using ValdeRix.Commands;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// A list of <see cref="IdiomTest"/> items that make up a test.
    /// </summary>
    public class IdiomTestList : System.Collections.ObjectModel.ObservableCollection<IdiomTest>
        , INotifyPropertyChanged
    {
        #region PropertyChangedProvider
        /// <summary>
        /// Holds the PropertyChanged subscribers. The accessors below change it, and
        /// OnPropertyChanged invokes it directly.
        /// </summary>
        [NonSerialized]
        PropertyChangedEventHandler PropertyChangedHandlers;

        /// <summary>
        /// Explicit accessors let the handler field carry NonSerialized, and they make concurrent
        /// subscribe and unsubscribe calls take turns on objlock.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // objlock is set by its field initializer, which runs before any constructor body,
                // so it exists before anyone can subscribe.
                lock (objlock)
                {
                    PropertyChangedHandlers += value;
                }
            }
            remove
            {
                lock (objlock)
                {
                    PropertyChangedHandlers -= value;
                }
            }
        }
        #endregion

        bool showResults;
        int m_IdLanguage1;
        int m_IdLanguage2;
        /// <summary>
        /// Sorted view over this collection, exposed as View.
        /// </summary>
        System.Windows.Data.ListCollectionView view;
        object objlock = new object();
        /// <summary>
        /// Starts as true, so CommandShowResults saves the wrong answers unless this is turned off.
        /// </summary>
        bool m_DoSaveErrors = true;
        bool m_RightAnswersRemovedFromErrors;
        bool m_ErrorsSaved;
        /// <summary>
        /// Stays empty until TempFileName first creates a file. The finalizer tests this field, not
        /// the property, so that it never creates a file.
        /// </summary>
        string tempFileName = "";
        SubjectType subjectType;
        /// <summary>
        /// Backing store for the subject pairs. subjects wraps its Source in a sorted view.
        /// </summary>
        MyCollectionViewSource<SubjectPair> SubjectPairs;
        ListCollectionView subjects;
        RelayCommand commandGenerate;
        RelayCommand commandShowResults;

        /// <summary>
        /// Creates both commands and both sorted views. No database access happens here; Subjects
        /// is filled on its first read.
        /// </summary>
        public IdiomTestList()
        {
            this.commandGenerate = new RelayCommand(this.CommandGenerate_Executed);
            this.commandShowResults = new RelayCommand(this.CommandShowResults_Executed);
            this.SubjectPairs = new MyCollectionViewSource<SubjectPair>();
            this.subjects = new ListCollectionView(this.SubjectPairs.Source);
            // Sorts by Subject1 and then Subject2, so pairs that share a first subject appear
            // together.
            this.subjects.SortDescriptions.Add(new System.ComponentModel.SortDescription("Subject1", ListSortDirection.Ascending));
            this.subjects.SortDescriptions.Add(new System.ComponentModel.SortDescription("Subject2", ListSortDirection.Ascending));
            this.view = new ListCollectionView(this);
            // View lists the items ordered by their Ordinal value.
            this.view.SortDescriptions.Add(new System.ComponentModel.SortDescription("Ordinal", System.ComponentModel.ListSortDirection.Ascending));
        }

        /// <summary>
        /// SubjectType has to be set before Subjects is first read, because that first read picks
        /// its query from SubjectType.
        /// </summary>
        public IdiomTestList(SubjectType subjectType)
            : this()
        {
            this.subjectType = subjectType;
        }

        /// <summary>
        /// Apaga o arquivo temporário criado
        /// </summary>
        ~IdiomTestList()
        {
            // Exceptions are swallowed because one escaping a finalizer would end the process.
            try
            {
                // The field is tested here because the TempFileName property would create a new
                // temp file when none exists.
                if (this.tempFileName.Length > 0)
                {
                    if (System.IO.File.Exists(this.TempFileName))
                    {
                        System.IO.File.Delete(this.TempFileName);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public string UITitle
        {
            get
            {
                // In the designer the title is empty and App.AppTitle is not read.
                if (!Util.IsInDesignerMode)
                {
                    return App.AppTitle + " - Testes";
                }
                else
                {
                    return "";
                }
            }
        }

        public bool ShowResults
        {
            get
            {
                return this.showResults;
            }
            set
            {
                // Unlike the other setters, this raises a change even when the value stays the
                // same.
                this.showResults = value;
                OnPropertyChanged("ShowResults");
            }
        }

        public int IdLanguage1
        {
            get
            {
                return this.m_IdLanguage1;
            }
            set
            {
                if (this.m_IdLanguage1 != value)
                {
                    this.m_IdLanguage1 = value;
                    OnPropertyChanged("IdLanguage1");
                }
            }
        }

        public int IdLanguage2
        {
            get
            {
                return this.m_IdLanguage2;
            }
            set
            {
                if (this.m_IdLanguage2 != value)
                {
                    this.m_IdLanguage2 = value;
                    OnPropertyChanged("IdLanguage2");
                }
            }
        }

        public ListCollectionView View
        {
            get { return this.view; }
        }

        /// <summary>
        /// Counted again on every read. For example, 20 items with 17 answered right give 17 here
        /// and 3 from Erros.
        /// </summary>
        public int Acertos
        {
            get
            {
                int i = 0;
                foreach (IdiomTest it in this)
                {
                    if (it.AnsweredOk) { i++; }
                }
                return i;
            }
        }

        public bool RightAnswersRemovedFromErrors
        {
            get
            {
                return this.m_RightAnswersRemovedFromErrors;
            }
            set
            {
                if (this.m_RightAnswersRemovedFromErrors != value)
                {
                    this.m_RightAnswersRemovedFromErrors = value;
                    OnPropertyChanged("RightAnswersRemovedFromErrors");
                }
            }
        }

        public bool DoSaveErrors
        {
            get
            {
                return this.m_DoSaveErrors;
            }
            set
            {
                if (this.m_DoSaveErrors != value)
                {
                    this.m_DoSaveErrors = value;
                    OnPropertyChanged("DoSaveErrors");
                }
            }
        }

        public bool ErrorsSaved
        {
            get
            {
                return this.m_ErrorsSaved;
            }
            set
            {
                if (this.m_ErrorsSaved != value)
                {
                    this.m_ErrorsSaved = value;
                    OnPropertyChanged("ErrorsSaved");
                }
            }
        }

        /// <summary>
        /// Returned as a float so that Nota's arithmetic stays in floating point.
        /// </summary>
        public float Erros
        {
            get
            {
                float erros = 0;
                foreach (IdiomTest it in this)
                {
                    if (!it.AnsweredOk) { erros++; }
                }
                return erros;
            }
        }

        /// <summary>
        /// Created on first read by Path.GetTempFileName, which also creates an empty file. Later
        /// reads return the same path for this object's lifetime, so each generation overwrites
        /// that same file.
        /// </summary>
        public string TempFileName
        {
            get
            {
                if (this.tempFileName.Length == 0)
                {
                    this.tempFileName = Path.GetTempFileName();
                }
                return this.tempFileName;
            }
        }

        public float Nota
        {
            get
            {
                // Grades on a 10-point scale that assumes 20 questions. For example, 3 wrong gives
                // (20 - 3) / 2 = 8.5. Only errors lower the grade, so a shorter list with no
                // errors still scores 10.
                return (20f - this.Erros) / 2f;
            }
        }

        public string TextoEscolha
        {
            get
            {
                if(this.SubjectType == SubjectType.SubjectTypeForeignLanguage)
                {
                    // The leading underscore marks the access key when WPF shows this text in a
                    // label.
                    return "_Escolha o par de idiomas para os testes:";
                }
                else
                {
                    return "_Escolha o tema para os testes: ";
                }
            }
        }

        public SubjectType SubjectType
        {
            get { return this.subjectType; }
            set
            {
                if (value != this.subjectType)
                {
                    this.subjectType = value;
                    this.OnPropertyChanged("SubjectType");
                }
            }
        }

        /// <summary>
        /// Filled from the database on first read and then cached. While the view stays empty,
        /// including when the query returns no rows, every read runs the query again.
        /// </summary>
        public ListCollectionView Subjects
        {
            get
            {
                if (this.subjects.Count == 0)
                {
                    // Open happens before the try, so the catch and finally only cover failures
                    // after the connection has opened.
                    App.ResConnection.Open();
                    try
                    {
                        string texto;
                        // Foreign-language subjects come as pairs: two KKK rows referenced by IdL
                        // and IdR of the same iiwks row, both with IsTranslation true. Other
                        // subjects use only the IdL side, with IsTranslation false.
                        if (this.SubjectType == SubjectType.SubjectTypeForeignLanguage)
                        {
                            texto = "Select L1.IdL1, L1.Language1,L2.IdL2, L2.Language2 From (Select i.Id, K.Id As IdL1, K.dd As Language1 From KKK as K, iiwks as i Where K.IsTranslation=True And K.Id = i.IdL) As L1, (Select i.Id,K.Id As IdL2, K.dd As Language2 From KKK as K, iiwks as i Where K.IsTranslation=True And K.Id = i.IdR) As L2 Where L1.Id = L2.Id";
                        }
                        else
                        {
                            texto = "Select K.Id As IdL1, K.dd As Language1 From KKK as K, iiwks as i Where K.IsTranslation=false And K.Id = i.IdL";
                        }
                        OleDbCommand cmd = new OleDbCommand(texto, App.ResConnection);
                        cmd.CommandType = System.Data.CommandType.Text;
                        OleDbDataReader reader = cmd.ExecuteReader();

                        while (reader.Read())
                        {
                            SubjectPair subjectPair = new SubjectPair();
                            subjectPair.Subject1 = reader.GetString(reader.GetOrdinal("Language1"));
                            subjectPair.IdSubject1 = reader.GetInt32(reader.GetOrdinal("IdL1"));
                            // For single subjects Subject2 is empty and IdSubject2 is not assigned
                            // here. MontaExercicios still copies IdSubject2 into IdLanguage2.
                            if (this.SubjectType == SubjectType.SubjectTypeForeignLanguage)
                            {
                                subjectPair.Subject2 = reader.GetString(reader.GetOrdinal("Language2"));
                                subjectPair.IdSubject2 = reader.GetInt32(reader.GetOrdinal("IdL2"));
                            }
                            else
                            {
                                subjectPair.Subject2 = "";
                            }

                            this.SubjectPairs.Source.Add(subjectPair);
                        }

                        reader.Close();
                    }
                    catch (Exception err)
                    {
                        // Errors are handed to Util.ThrowProcError, and the finally closes the
                        // connection.
                        Util.ThrowProcError(err, System.Reflection.MethodInfo.GetCurrentMethod());
                    }
                    finally
                    {
                        if (App.ResConnection.State == System.Data.ConnectionState.Open)
                        {
                            App.ResConnection.Close();
                        }
                    }
                }
                return this.subjects;
            }
        }

        public RelayCommand CommandGenerate
        {
            get { return this.commandGenerate; }
        }

        public RelayCommand CommandShowResults
        {
            get { return this.commandShowResults; }
        }
        
        /// <summary>
        /// Pauses list playback while the test is built. The finally resumes playback unless the
        /// user had stopped it, whether or not generation failed.
        /// </summary>
        void CommandGenerate_Executed(object parameter)
        {
            try
            {
                App.MainModel.MessageListsExhibitor.StopPlayingLists(false);

                Util.DoEvents();

                using (new WpfHourGlass())
                {
                    this.MontaExercicios();
                }
            }
            catch (Exception err)
            {
                Util.ShowEventHandlerError(err, System.Reflection.MethodInfo.GetCurrentMethod());
            }
            finally
            {
                if (!App.MainModel.MessageListsExhibitor.ExhibitionStoppedByUser)
                    App.MainModel.MessageListsExhibitor.PlayLists();
            }
        }

        /// <summary>
        /// Order matters. Wrong answers are written to ET first, then the ET rows of right answers
        /// are deleted, and only after that do the items switch to results. Any failure stops
        /// before ShowResults is set.
        /// </summary>
        void CommandShowResults_Executed(object parameter)
        {
            try
            {
                if (this.DoSaveErrors)
                {
                    this.SaveErrors();
                }
                this.RemoveRightAnswersFromErrors();
                // Each item shows its own result before the list-level flag is raised.
                for (int i = 0; i < this.Count; i++)
                {
                    this[i].ShowResults = true;
                }
                this.ShowResults = true;
            }
            catch (Exception err)
            {
                Util.ShowEventHandlerError(err, System.Reflection.MethodInfo.GetCurrentMethod());
            }
        }

        /// <summary>
        /// Rebuilds the test from the selected pair. The error history supplies up to 300
        /// candidates and a random pick per VV supplies the rest, all staged in the temporary
        /// database. At most 20 rows with Len(vv) &gt; 1 become items.
        /// </summary>
        void MontaExercicios()
        {
            string tableName;
            SubjectPair subjectPair = null;
            // Reading Subjects also fills the view if it is still empty. CurrentItem is the pair
            // selected in that view.
            subjectPair = this.Subjects.CurrentItem as SubjectPair;
            if (subjectPair == null)
            {
                Util.MessageBox("Selecione par de idiomas para os testes.", "Lorsavan ValdeRix 4.0", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk, System.Windows.MessageBoxResult.Cancel, System.Windows.MessageBoxOptions.None);
                return;
            }
            // Stored so that RemoveRightAnswersFromErrors and SaveItemAsError later work on the
            // same iiwks pair.
            this.IdLanguage1 = subjectPair.IdSubject1;
            this.IdLanguage2 = subjectPair.IdSubject2;
            if(this.SubjectType == SubjectType.SubjectTypeForeignLanguage)
            {
                // For example, IdLanguage1 3 and IdLanguage2 7 give works3_7.
                tableName = "works" + this.IdLanguage1.ToString() + "_" + this.IdLanguage2.ToString();
            }
            else
            {
                // For single subjects the first id fills both halves, so id 5 gives works5_5.
                tableName = "works" + subjectPair.IdSubject1.ToString() + "_" + subjectPair.IdSubject1.ToString();
            }

            try
            {
                // Cleared before the database work, so a failure below leaves no items from the
                // previous test.
                this.Clear();

                // Copia o banco de trabalho para um arquivo temporário
                File.Copy(App.WorkDBFile, this.TempFileName, true);

                // The temp file has just been overwritten with App.WorkDBFile, so the SELECT INTO
                // statements below create their tables in a fresh copy on every run.
                App.ResConnection.Open();
                // Gives each (VV, ID) group a sort key, Ordem: the maximum of an rnd expression
                // over NOW and the id. The result is written to ORDEM in the temp database.
                OleDbCommand cmd = new OleDbCommand("SELECT VV, ID, Max(rnd(INT(NOW*id)-NOW*id)) as Ordem INTO [;DATABASE="
                    + this.TempFileName + ";].ORDEM FROM " + tableName + " GROUP BY VV,ID", App.ResConnection);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.ExecuteNonQuery();
                
                // For each VV, keeps the ID rows whose Ordem equals that VV's maximum, orders them
                // by that key and stores at most 600 in SELECAO.
                cmd = new OleDbCommand("SELECT TOP 600 O2.ID, S.VV INTO [;DATABASE="
                    + this.TempFileName + ";].SELECAO FROM (SELECT O.VV, MAX(O.Ordem) As OrdemS FROM [;DATABASE="
                    + this.TempFileName + ";].Ordem As O GROUP BY O.VV) As S INNER JOIN [;DATABASE="
                    + this.TempFileName + ";].Ordem As O2 ON (S.OrdemS = O2.Ordem And S.vv=O2.vv) ORDER BY S.OrdemS", App.ResConnection);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.ExecuteNonQuery();

                // Counts ET rows for this pair whose EDate is older than now minus
                // DaysErrorsReturn days and HoursErrorsReturn hours, so these errors are due to
                // come back.
                OleDbDataReader reader = Util.GetResDataReader("SELECT Count(*) FROM [;DATABASE="
                    + App.DBFileName
                    + ";PWD=<user-db-password>].ET As ETx Inner Join IIWks On (ETx.EDate < "
                    + Util.DateTimeSQL(DateTime.Now.Subtract(new TimeSpan(Settings.Instance.DaysErrorsReturn, Settings.Instance.HoursErrorsReturn, 0, 0)))
                    + " And ETx.Idiiwks=IIWks.Id And IIWks.IdL=" + subjectPair.IdSubject1.ToString()
                    + " And IIWks.IdR=" + subjectPair.IdSubject2.ToString() + ")", null);
                reader.Read();
                int i = reader.GetInt32(0);
                // Capped at 300 returning errors, so at least half of the 600 staged rows are
                // fresh picks.
                if (i > 300)
                {
                    i = 300;
                }

                // For example, 120 due errors stage 120 error rows, newest EDate first, with their
                // EDate kept. Then up to 480 SELECAO rows whose vv is not already staged are added
                // with a Null EDate.
                if (i > 0)
                {
                    // SELECT INTO creates the tableName table inside the temp database, and the
                    // INSERT below appends to it.
                    cmd = new OleDbCommand("SELECT Top " + i.ToString() + " v.Id,v.vv, v.dd, v.dd2, ETx.EDate INTO [;DATABASE=" + this.TempFileName + ";].[" + tableName + "] FROM [" + tableName + "] as v Inner Join (Select ET.Idee, ET.EDate FROM iiwks INNER JOIN [;DATABASE="
                        + App.DBFileName + ";PWD=<user-db-password>].ET ON (iiwks.Id = ET.Idiiwks And IIWks.IdL="
                        + subjectPair.IdSubject1.ToString() + " And IIWks.IdR=" + subjectPair.IdSubject2.ToString() + ")) As ETx On (ETx.EDate < "
                        + Util.DateTimeSQL(DateTime.Now.Subtract(new TimeSpan(Settings.Instance.DaysErrorsReturn, Settings.Instance.HoursErrorsReturn, 0, 0)))
                        + String.Format(" And v.Id = ETx.Idee) ORDER BY ETx.EDate DESC, rnd(INT(NOW*v.Id )-NOW*v.Id)"), App.ResConnection);
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.ExecuteNonQuery();
                    // The NOT IN on vv keeps an expression from appearing both as a returning
                    // error and as a fresh pick.
                    cmd = new OleDbCommand("INSERT INTO [;DATABASE=" + this.TempFileName + ";].[" + tableName + "] SELECT TOP "
                        + (600 - i).ToString() + " Id, vv, dd, dd2, Null As EDate FROM (Select vi.Id,vi.vv, vi.dd, vi.dd2 " 
                        + "FROM  [;DATABASE=" + this.TempFileName + ";].Selecao as S INNER JOIN [" + tableName + "] as vi "
                        + "ON S.Id = vi.Id) WHERE vv not in (Select vv From [;DATABASE=" + this.TempFileName + ";].[" + tableName + "]) ORDER BY rnd(INT(NOW*id)-NOW*id)", App.ResConnection);
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    // With no due errors, all 600 slots come from SELECAO and every EDate is Null.
                    cmd = new OleDbCommand("SELECT TOP 600 Id, vv, dd, dd2, Null As EDate INTO [;DATABASE=" + this.TempFileName + ";].[" + tableName + "] FROM (Select vi.Id,vi.vv, vi.dd, vi.dd2 "
                        + "FROM  [;DATABASE=" + this.TempFileName + ";].Selecao as S INNER JOIN [" + tableName 
                        + "] as vi ON S.Id = vi.Id) ORDER BY rnd(INT(NOW*id)-NOW*id)", App.ResConnection);
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.ExecuteNonQuery();
                }

                // The count reader stays open across the inserts and is closed only here.
                reader.Close();

                // Skips rows whose vv is one character or shorter, and reads the rest in a new
                // random order.
                reader = Util.GetResDataReader("Select  id, vv, dd, dd2, EDate FROM [;DATABASE=" + this.TempFileName + ";].[" + tableName + "] WHERE Len(vv) > 1 ORDER BY rnd(INT(NOW*id)-NOW*id)", null);
                int h = 1;
                while (reader.Read())
                {
                    // A Null EDate leaves the default DateTime. SaveItemAsError compares ErrorDate
                    // against that default value to choose insert over update.
                    DateTime EDate = new DateTime();
                    if (reader[reader.GetOrdinal("EDate")] != DBNull.Value)
                    {
                        EDate = reader.GetDateTime(reader.GetOrdinal("EDate"));
                    }
                    // dd and dd2 pass through Util.GetLongBinaryValue and Util.DecryptUTF8Bytes. h
                    // is the item's position, from 1 to 20.
                    IdiomTest itt = new IdiomTest(reader.GetInt32(0),
                        Util.DecryptUTF8Bytes(Util.GetLongBinaryValue(reader, reader.GetOrdinal("dd"))),
                        Util.DecryptUTF8Bytes(Util.GetLongBinaryValue(reader, reader.GetOrdinal("dd2"))),
                        reader.GetString(reader.GetOrdinal("vv")),
                        h, EDate);
                    this.Add(itt);
                    h++;
                    // Stops after 20 items even though up to 600 rows were staged. Fewer
                    // qualifying rows give a shorter test.
                    if (h > 20) { break; }
                }

                reader.Close();
            }
            catch (Exception err)
            {
                Util.ThrowProcError(err, System.Reflection.MethodInfo.GetCurrentMethod());
            }
            finally
            {
                if (App.ResConnection.State == System.Data.ConnectionState.Open)
                {
                    App.ResConnection.Close();
                }
            }
        }

        /// <summary>
        /// Deletes the ET rows of correctly answered items for the current IdLanguage1/IdLanguage2
        /// pair, so MontaExercicios no longer counts them as due errors.
        /// </summary>
        public void RemoveRightAnswersFromErrors()
        {
            try
            {
                string texto = "DELETE ETx.* From [;DATABASE=" + App.DBFileName + ";PWD=<user-db-password>].ET As ETx INNER JOIN (SELECT Id as iiwksId FROM iiwks WHERE IdL=" 
                    + this.IdLanguage1.ToString() + " AND IdR=" + this.m_IdLanguage2.ToString()
                    + ") As I ON (ETx.Idiiwks=I.iiwksId And ETx.Idee In ";
                // For example, right answers with ExpressionId 4 and 9 build "4,9,". The trailing
                // comma is trimmed and the list wrapped as "(4,9))"; the second parenthesis closes
                // the ON clause.
                string idlist="";
                foreach (IdiomTest it in this)
                {
                    if (it.AnsweredOk)
                    {
                        idlist = idlist + it.ExpressionId.ToString() + ",";
                    }
                }
                // With no right answers no statement runs, but the flag below is still set.
                if (idlist.Length > 0)
                {
                    idlist = idlist.Substring(0, idlist.Length - 1);
                    idlist = "(" + idlist + "))";
                    texto = texto + idlist;
                    App.ResConnection.Open();
                    OleDbCommand cmd = new OleDbCommand(texto, App.ResConnection);
                    cmd.ExecuteNonQuery();
                    App.ResConnection.Close();
                }
                this.RightAnswersRemovedFromErrors = true;
            }
            catch (Exception err)
            {
                Util.ThrowProcError(err, System.Reflection.MethodInfo.GetCurrentMethod());
            }
            finally
            {
                if (App.ResConnection.State == System.Data.ConnectionState.Open)
                {
                    App.ResConnection.Close();
                }
            }
        }

        /// <summary>
        /// Writes an ET entry for each wrong answer. ErrorsSaved is set only if every item saves
        /// without error.
        /// </summary>
        public void SaveErrors()
        {
            try
            {
                foreach (IdiomTest it in this)
                {
                    if (!it.AnsweredOk)
                    {
                        this.SaveItemAsError(it);
                    }
                }

                this.ErrorsSaved = true;
            }
            catch (Exception err)
            {
                Util.ThrowProcError(err, System.Reflection.MethodInfo.GetCurrentMethod());
            }
            finally
            {
                if (App.ResConnection.State == System.Data.ConnectionState.Open)
                {
                    App.ResConnection.Close();
                }
            }
        }

        /// <summary>
        /// For an item whose ErrorDate is the default DateTime, inserts a new ET row dated now.
        /// Otherwise it moves the existing row's EDate to now, which restarts its return delay.
        /// </summary>
        void SaveItemAsError(IdiomTest ci)
        {
            try
            {
                string texto;
                if (ci.ErrorDate == new DateTime())
                {
                    texto = "Insert Into [;DATABASE=" + App.DBFileName + ";PWD=<user-db-password>].ET Select i.Id as Idiiwks, "
                        + ci.ExpressionId.ToString() + " as Idee,"
                        + Util.DateTimeSQL(DateTime.Now) + " as EDate From (SELECT Id From iiwks Where IdL="
                        + this.IdLanguage1.ToString() + " And IdR=" + this.IdLanguage2.ToString() + ") as i";
                }
                else
                {
                    texto = "Update [;DATABASE=" + App.DBFileName + ";PWD=<user-db-password>].ET INNER JOIN (SELECT Id From iiwks Where IdL="
                        + this.IdLanguage1.ToString() + " And IdR=" + this.IdLanguage2.ToString()
                        + ") as i ON (ET.IdiiWks=i.Id And " + ci.ExpressionId.ToString() + " = ET.Idee) SET EDate="
                        + Util.DateTimeSQL(DateTime.Now);
                }
                App.ResConnection.Open();
                OleDbCommand cmd = new OleDbCommand(texto, App.ResConnection);
                // Zero affected rows means there was no matching iiwks row for the insert or ET
                // row for the update. That is treated as a failure.
                int z = cmd.ExecuteNonQuery();
                if (z == 0)
                {
                    throw new LocalHandledException("Erro no salvamento dos erros para futuros novos testes de reforço.");
                }
            }
            catch (Exception err)
            {
                Util.ThrowProcError(err, System.Reflection.MethodInfo.GetCurrentMethod());
            }
            finally
            {
                if (App.ResConnection.State == System.Data.ConnectionState.Open)
                {
                    App.ResConnection.Close();
                }
            }
        }

        protected void OnPropertyChanged(string PropertyName)
        {
            // Nothing to raise when there are no subscribers.
            if (PropertyChangedHandlers == null)
                return;
            // Because every public property is announced, one setter call also notifies listeners
            // of computed values such as Nota, Acertos and Erros.
            System.Reflection.PropertyInfo[] properties = this.GetType().GetProperties();

            // Raise PropertyChanged once for every public property of this object.
            foreach (System.Reflection.PropertyInfo property in properties)
            {
                PropertyChangedHandlers(this, new PropertyChangedEventArgs(property.Name));
            }
        }
    }
}
