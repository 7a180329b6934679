/*
 * Lists the language pairs that have recorded errors for either tests or crosswords, as chosen by
 * the ErrorType given to the constructor, and deletes those errors for the pairs the user marks as
 * selected. The Subjects getter runs the query for that type on first read and fills a
 * ListCollectionView with SubjectPair items. The clear command walks the same view, deletes the
 * errors for each selected pair and then raises CloseNotification. Both paths use the shared
 * App.ResConnection and close it in finally blocks.
 */
using System.Collections.ObjectModel;
using System.Data;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using ValdeRix.Commands;
using System.Data.OleDb;
using System;

namespace ValdeRix.ViewModels
{
    public class ClearErrorsInExercises : ViewModelBase
    {
        private ListCollectionView subjects;
        private RelayCommand commandCloseWindow;
        private RelayCommand commandClearErrors;
        private ErrorType m_Type;

        /// <summary>
        /// Type is set first because both the listing query and the delete statements are chosen by
        /// it.
        /// </summary>
        public ClearErrorsInExercises(ErrorType _errorType):base()
        {
            Type = _errorType;
            commandClearErrors = new RelayCommand(CommandClearErrors_Executed, CanExecute_CommandClearErrors);
            commandCloseWindow = new RelayCommand(CommandCloseWindow_Executed, CanExecute_CommandCloseWindow);
        }

        #region Propriedades Bindables

        public ListCollectionView Subjects
        {
            get
            {
                if (subjects == null)
                    subjects = new ListCollectionView(new ObservableCollection<SubjectPair>());

                // The load runs whenever the view is empty, so a query that returns no rows runs
                // again on the next read of Subjects.
                if (subjects.Count == 0) // se já carregado então não carregamos de novo
                {
                    // Open is called outside the try, so a failed Open propagates straight out of
                    // the getter. Once the connection is open, the finally block closes it.
                    App.ResConnection.Open();
                    OleDbDataReader reader = null;
                    String sqlCommand = null;

                    // Any Type other than these two leaves sqlCommand null. The command built from
                    // it then fails inside the try and reaches Util.ThrowProcError.
                    switch (Type)
                    {
                        case ErrorType.IdiomTests:
                            // Joins two KKK subqueries over iiwks, one on IdL and one on IdR, both
                            // limited to IsTranslation true. They are also joined to ET counts
                            // grouped by idiiwks from the database file App.DBFileName, so only
                            // pairs with at least one ET row appear, sorted by Language1 and then
                            // Language2. Each matching iiwks Id gives its own row.
                            sqlCommand = "Select L1.IdL1, L1.Language1, L2.IdL2, L2.Language2 From (Select i.Id, K.Id As IdL1, K.dd As Language1 From KKK as K, iiwks as i Where K.IsTranslation=True And K.Id = i.IdL) As L1, (Select i.Id,K.Id As IdL2, K.dd As Language2 From KKK as K, iiwks as i Where K.IsTranslation=True And K.Id = i.IdR) As L2, (Select Count(idiiwks), idiiwks FROM [;DATABASE=" + App.DBFileName + ";PWD=<user-db-password>].ET GROUP BY idiiwks) As E Where L1.Id = L2.Id AND L2.Id = E.idiiwks ORDER BY L1.Language1, L2.Language2";
                            break;
                        case ErrorType.Crosswords:
                            // Same shape for crosswords, using ii and the EC table keyed by idii.
                            sqlCommand = "Select L1.IdL1, L1.Language1, L2.IdL2, L2.Language2 From (Select i.Id, K.Id As IdL1, K.dd As Language1 From KKK as K, ii as i Where K.IsTranslation=True And K.Id = i.IdL) As L1, (Select i.Id,K.Id As IdL2, K.dd As Language2 From KKK as K, ii as i Where K.IsTranslation=True And K.Id = i.IdR) As L2, (Select Count(idii), idii FROM [;DATABASE=" + App.DBFileName + ";PWD=<user-db-password>].EC GROUP BY idii) As E Where L1.Id = L2.Id AND L2.Id = E.idii ORDER BY L1.Language1, L2.Language2";
                            break;
                    }

                    try
                    {
                        OleDbCommand cmd = new OleDbCommand(sqlCommand, App.ResConnection);
                        cmd.CommandType = CommandType.Text;
                        reader = cmd.ExecuteReader();

                        while (reader.Read())
                        {
                            SubjectPair subjPair = new SubjectPair();
                            // Columns are looked up by name through GetOrdinal, so they follow the
                            // SELECT aliases rather than their positions.
                            subjPair.Subject1 = reader.GetString(reader.GetOrdinal("Language1"));
                            subjPair.IdSubject1 = reader.GetInt32(reader.GetOrdinal("IdL1"));
                            subjPair.Subject2 = reader.GetString(reader.GetOrdinal("Language2"));
                            subjPair.IdSubject2 = reader.GetInt32(reader.GetOrdinal("IdL2"));
                            ((ObservableCollection<SubjectPair>)subjects.SourceCollection).Add(subjPair);
                        }
                        reader.Close();
                    }
                    catch (Exception ex)
                    {
                        Util.ThrowProcError(ex, MethodInfo.GetCurrentMethod());
                    }
                    finally
                    {
                        if (App.ResConnection.State == ConnectionState.Open)
                            App.ResConnection.Close();
                    }
                }

                return subjects;
            }
        }

        public RelayCommand CommandCloseWindow
        {
            get { return commandCloseWindow; }
        }

        public RelayCommand CommandClearErrors
        {
            get { return commandClearErrors; }
        }

        public ErrorType Type
        {
            get { return m_Type; }
            set
            {
                if (m_Type != value)
                {
                    m_Type = value;
                    OnPropertyChanged("Type");
                }
            }
        }

        #endregion

        #region Delegate Implementation From Commands

        #region CommandCloseWindow

        private void CommandCloseWindow_Executed(object args)
        {
            // Raises CloseNotification with a null argument and does nothing else.
            CloseNotification.Raise(null);
        }

        private bool CanExecute_CommandCloseWindow(object args)
        {
            return true;
        }
        #endregion

        #region CommandClearErrors

        /// <summary>
        /// For each pair marked Selected, deletes its error rows for the current Type and shows a
        /// success message. Pairs that are not selected are skipped.
        /// </summary>
        private void CommandClearErrors_Executed(object args)
        {
            string command = null;
            try
            {
                // Enumerating Subjects here runs the load first if the view is still empty.
                foreach (SubjectPair subjPair in Subjects)
                {
                    if (subjPair.Selected == true)
                    {
                        switch (Type)
                        {
                            case ErrorType.IdiomTests:
                                // Deletes the ET rows whose iiWks item has the pair's IdL and IdR.
                                // Both ids are integers turned into text with ToString.
                                command
                                    = "DELETE ET.* FROM [;DATABASE=" + App.DBFileName + ";PWD=<user-db-password>].ET, iiWks as i WHERE ET.idiiwks = i.Id And i.IdL="
                                    + subjPair.IdSubject1.ToString() + " And i.IdR=" + subjPair.IdSubject2.ToString();
                                break;
                            case ErrorType.Crosswords:
                                command
                                    = "DELETE EC.* FROM [;DATABASE=" + App.DBFileName + ";PWD=<user-db-password>].EC, ii as i WHERE EC.idii = i.Id And i.IdL="
                                    + subjPair.IdSubject1.ToString() + " And i.IdR=" + subjPair.IdSubject2.ToString();
                                break;
                        }
                        // The connection is opened for the first selected pair and then stays open
                        // for the rest of the loop.
                        if (App.ResConnection.State != ConnectionState.Open)
                            App.ResConnection.Open();
                        OleDbCommand cm = new OleDbCommand(command, App.ResConnection);
                        cm.CommandType = CommandType.Text;
                        // A zero-row delete is ambiguous, so a follow-up count decides. If rows
                        // remain, LocalHandledException names testes or cruzadas and ends the
                        // loop. For example, 3 remaining rows throw, while 0 falls through to the
                        // success message.
                        if (cm.ExecuteNonQuery() == 0)
                        {
                            switch (Type)
                            {
                                case ErrorType.IdiomTests:
                                    command
                                        = "Select Count(ET.idiiwks) FROM [;DATABASE=" + App.DBFileName + ";PWD=<user-db-password>].ET, iiWks as i WHERE ET.idiiwks = i.Id And i.IdL="
                                        + subjPair.IdSubject1.ToString() + " And i.IdR=" + subjPair.IdSubject2.ToString();
                                    break;
                                case ErrorType.Crosswords:
                                    command
                                        = "Select Count(EC.idii) FROM [;DATABASE=" + App.DBFileName + ";PWD=<user-db-password>].EC, ii as i WHERE EC.idii = i.Id And i.IdL="
                                        + subjPair.IdSubject1.ToString() + " And i.IdR=" + subjPair.IdSubject2.ToString();
                                    break;
                            }
                            OleDbDataReader reader = Util.GetResDataReader(command, null);
                            if (reader.Read())
                            {
                                int count = reader.GetInt32(0);
                                reader.Close();
                                if (count > 0)
                                    throw new LocalHandledException("Erro na exclusão dos erros de "
                                                                    + ((Type == ErrorType.IdiomTests) ? "testes" : "cruzadas")
                                                                    + ".");
                            }
                            else reader.Close();
                        }
                        // Shown once per selected pair, so two selected pairs produce two
                        // messages.
                        Util.MessageBox("Erros excluídos com sucesso!",
                                        App.AppTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                Util.ShowEventHandlerError(ex, MethodInfo.GetCurrentMethod());
            }
            finally
            {
                // Runs after success and after error alike: the connection is closed and
                // CloseNotification is raised, even when a delete failed.
                if (App.ResConnection.State == ConnectionState.Open)
                    App.ResConnection.Close();
                CloseNotification.Raise(null);
            }
        }

        private bool CanExecute_CommandClearErrors(object args)
        {
            return true;
        }
        #endregion
        #endregion
    }
}
