/*
 * View model for the data-protection password dialog, which validates input and stores the whole
 * object as one serialized blob in the Psw table. The Save command is enabled only while every
 * rule in CreateRules passes. When run, it copies NewPassword into Password and clears
 * OldPassword. It then inserts or updates the blob inside a transaction and closes the dialog.
 * Load reads the blob from the first row and deserializes it, returning null when the table is
 * empty. The commands are not serialized, so InitializeThis recreates them after construction and
 * after deserialization.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using ValdeRix.Commands;
using System.Windows;
using System.Data.OleDb;
using System.Data;
using System.Reflection;
using ValdeRix.Interactions;

namespace ValdeRix.ViewModels
{
  [Serializable]
  public class UserPassword : ViewModelBase
  {
    /// <summary>
    /// Commands hold delegates bound to this instance, so they are excluded from serialization and
    /// rebuilt in InitializeThis.
    /// </summary>
    [NonSerialized]
    private RelayCommand commandCancel;
    [NonSerialized]
    private RelayCommand commandSave;

    //variable
    private string oldPassword = "";
    private string password = "";
    private string confirmationPassword = "";
    private string newPassword = "";
    private string passwordRecoveryQuestion = "";
    private string passwordRecoveryAnswer = "";

    public UserPassword()
    {
      InitializeThis();
    }

    #region "Properties"
    public string Caption
    {
      get { return App.AppTitle + " - Senha de proteção dos dados"; }
    }

    public RelayCommand CommandCancel
    {
      get { return commandCancel; }
    }
    public RelayCommand CommandSave
    {
      get { return commandSave; }
    }


    public string OldPassword
    {
      get { return oldPassword; }
      set
      {
        if (value != oldPassword)
        {
          oldPassword = Util.TrimTxt(value);
          OnPropertyChanged("OldPassword");
        }
      }
    }

    /// <summary>
    /// Holds the password currently in force; the dialog's entry goes to NewPassword and is copied
    /// here only when saving.
    /// </summary>
    public string Password
    {
      get
      {
        return password;
      }
      set
      {
        if (value != password)
        {
          password = Util.TrimTxt(value);
          OnPropertyChanged("Password");
        }
      }
    }

    public string ConfirmationPassword
    {
      get
      {
        return confirmationPassword;
      }
      set
      {
        if (value != confirmationPassword)
        {
          confirmationPassword = Util.TrimTxt(value);
          OnPropertyChanged("ConfirmationPassword");
        }
      }
    }


    public string NewPassword
    {
      get { return newPassword; }
      set
      {
        if (value != newPassword)
        {
          newPassword = Util.TrimTxt(value);
          OnPropertyChanged("NewPassword");
        }
      }
    }

    public string PasswordRecoveryQuestion
    {
      get { return passwordRecoveryQuestion; }
      set
      {
        if (value != passwordRecoveryQuestion)
        {
          passwordRecoveryQuestion = Util.TrimTxt(value);
          OnPropertyChanged("PasswordRecoveryQuestion");
        }
      }
    }

    public string PasswordRecoveryAnswer
    {
      get { return passwordRecoveryAnswer; }
      set
      {
        if (value != passwordRecoveryAnswer)
        {
          passwordRecoveryAnswer = Util.TrimTxt(value);
          OnPropertyChanged("PasswordRecoveryAnswer");
        }
      }
    }

    #endregion

    #region "Methods"
    protected override void InitializeThis()
    {
      base.InitializeThis();
      commandCancel = new RelayCommand(CommandCancel_Executed, CanExecute_CommandCancel);
      commandSave = new RelayCommand(CommandSave_Executed, CanExecute_CommandSave);
    }

    [OnDeserialized]
    private void OnDesserialized(StreamingContext context)
    {
      InitializeThis();
    }

    private void CommandSave_Executed(object args)
    {
      try
      {
        // Rules are checked again at execution time; on failure the exception is reported through
        // the catch below instead of leaving the handler.
        if (IsValid)
        {
          // Password is assigned before Save so the serialized blob carries the new value, and
          // OldPassword is cleared so it is not stored. Fields are written directly, so no
          // PropertyChanged is raised for them.
          password = newPassword;
          oldPassword = "";
          Save();
          // Save closes the dialog with a null notification, while Cancel passes a dialog
          // notification.
          CloseNotification.Raise(null);
        }
        else
        {
          throw new LocalHandledException("Dados inválidos.");
        }
      }
      catch (Exception err)
      {
        Util.ShowEventHandlerError(err, MethodInfo.GetCurrentMethod());
      }
    }

    private bool CanExecute_CommandSave(object args)
    {
      return IsValid;
    }

    private void CommandCancel_Executed(object args)
    {
      GenericInteractionRequestEventArgs notification =
        new GenericInteractionRequestEventArgs(this, ModalityType.None, "", InteractionRequestType.Dialog);
      CloseNotification.Raise(notification);
    }

    private bool CanExecute_CommandCancel(object args)
    {
      return true;
    }

    protected override List<Rule> CreateRules()
    {
      List<Rule> rules = base.CreateRules();

      // For an existing record, OldPassword must equal the stored Password; for example, stored
      // "abc" with OldPassword "abc" passes. A new record skips this check.
      rules.Add(new SimpleRule("OldPassword", "Senha antiga incorreta.", delegate
      {
        if (IsNew || (Password == OldPassword))
          return true;
        else
          return false;
      }));

      // The old password is demanded only when an existing password is being replaced, that is,
      // when the record is not new and NewPassword is not empty.
      rules.Add(new SimpleRule("OldPassword", "Faltando informar senha antiga.", delegate
      {
        if (!IsNew && NewPassword.Length > 0)
          return OldPassword.Trim().Length > 0;
        else
          return true;
      }));
      rules.Add(new SimpleRule("NewPassword", "Nova senha não pode ser nula.", delegate
      {
        return (NewPassword.Length > 0);
      }));
      // This rule and the next require the recovery question and answer to be filled together or
      // left empty together.
      rules.Add(new SimpleRule("PasswordRecoveryQuestion", "Faltando informar a pergunta de recuperação da senha.", delegate
      {
        if ((PasswordRecoveryAnswer.Length > 0) && (PasswordRecoveryQuestion.Length == 0))
          return false;
        else
          return true;
      }));
      rules.Add(new SimpleRule("PasswordRecoveryAnswer", "Faltando informar a resposta de recuperação da senha.", delegate
      {
        if ((PasswordRecoveryQuestion.Length > 0) && (PasswordRecoveryAnswer.Length == 0))
          return false;
        else
          return true;
      }));
      // Together with the next rule, the confirmation must be non-empty and exactly equal to
      // NewPassword.
      rules.Add(new SimpleRule("ConfirmationPassword", "Senha de confirmação diferente da senha digitada.", delegate
      {
        return ConfirmationPassword == NewPassword;
      }));
      rules.Add(new SimpleRule("ConfirmationPassword", "Senha de confirmação não pode ser nula.", delegate
      {
        return (ConfirmationPassword.Length > 0);
      }));

      return rules;
    }

    /// <summary>
    /// Load a persisted UserPassword from database.
    /// </summary>
    public static UserPassword Load()
    {
      string sql;
      UserPassword userPassword = null;
      sql = "Select Data From Psw";

      //declare a buffer to read the data.
      byte[] buffer = null;
      try
      {
        App.Connection.Open();
        //create an OleDbCommand which returns the serialized password data
        OleDbCommand cmd = new OleDbCommand(sql, App.Connection);
        cmd.CommandType = CommandType.Text;

        OleDbDataReader reader = cmd.ExecuteReader();
        //read only the first row...
        if (reader.Read())
        {
          //get the actual size of the blob field
          long blobSize = reader.GetBytes(0, 0, null, 0, int.MaxValue);
          {
            // When the length fits in Int32, the whole field is read into one buffer with a single
            // call.
            if (blobSize <= int.MaxValue)
            {
              //allocate a buffer, the size of the blob field and read the data into it.
              //for the sake of simplicity here, we assume that the size of the data is not
              //greater than Int32.MaxValue (2,147,483,647).
              buffer = new byte[blobSize];
              blobSize = reader.GetBytes(0, 0, buffer, 0, int.MaxValue);
            }
            else
            {
              int bytesRead = 0;
              //use a bufferSize of Int32.Max which actually is the max size of 
              // the ADO buffer.
              int bufferSize = int.MaxValue;

              //there are more bytes to be copied, since the blobSize is larger than
              //Int32.Max
              buffer = new byte[blobSize];

              //the reader still returns blobSize bytes, even though that exceeds
              //Int32.Max, but will not fail -- the call will simply return those
              //bytes still remaining
              blobSize = reader.GetBytes(0, 0, buffer, (int)bytesRead, (int)bufferSize);
              while (blobSize == int.MaxValue)
              {
                bytesRead += bufferSize;
                //continue from "where we left off." bufferSize is still max as
                //long as there are more than Int32.Max bytes in the blob
                blobSize = reader.GetBytes(0, bytesRead, buffer, bytesRead, (int)bufferSize);
              }
            }
          }
        }
        reader.Close();

        //query an object from a previously built byte stream
        if (buffer != null)
        {
          userPassword = Util.DesserializeObject<UserPassword>(buffer);
          // The loaded object is flagged as existing and unchanged, so a later Save takes the
          // update path and the old-password rule applies.
          userPassword.oldPassword = "";
          userPassword.MarkNew(false);
          userPassword.MarkDirty(false);
        }
      }
      catch (Exception err)
      {
        Util.ThrowProcError(err, MethodInfo.GetCurrentMethod());
      }
      finally
      {
        if (App.Connection.State == System.Data.ConnectionState.Open)
          App.Connection.Close();
      }
      return userPassword;
    }

    public void Save()
    {
      OleDbTransaction localTransaction = null;
      string sql;

      try
      {
        App.Connection.Open();
        // The insert and its read-back share this transaction, so a failed check before Commit is
        // rolled back in the catch.
        localTransaction = App.Connection.BeginTransaction();

        if (IsNew)
        {
          sql = "Insert Into Psw " +
                 "(Data) " +
                 "Values " +
                 "(@Data)";

          OleDbCommand saveCmd = new OleDbCommand(sql, App.Connection, localTransaction);
          saveCmd.CommandType = CommandType.Text;
          saveCmd.Parameters.AddWithValue("@Data", Util.SerializeObject(this));

          if (saveCmd.ExecuteNonQuery() == 0)
            throw new LocalHandledException("Erro no salvamento das informações de senha de proteção.");

          //Check that the data was stored
          sql = "Select Data From Psw";
          saveCmd.CommandText = sql;
          OleDbDataReader newIdReader = saveCmd.ExecuteReader();
          if (newIdReader.Read() == false)
            throw new LocalHandledException("Erro no salvamento das informações de senha de proteção.");
          newIdReader.Close();

        }
        else
        {
          //Update
          sql = "UPDATE Psw Set " +
                "Data=@Data";

          OleDbCommand updateCmd = new OleDbCommand(sql, App.Connection, localTransaction);
          updateCmd.CommandType = CommandType.Text;
          updateCmd.Parameters.AddWithValue("@Data", Util.SerializeObject(this));

          if (updateCmd.ExecuteNonQuery() == 0)
            throw new LocalHandledException("Erro no salvamento de senha de proteção.");

        }

        localTransaction.Commit();
        App.Connection.Close();

        // Checked before MarkNew(false) runs below, so the message matches whether an insert or an
        // update happened.
        if (isNew)
          Util.MessageBox("Senha criada com sucesso.", "Lorsavan ValdeRix 4.0", MessageBoxButton.OK, MessageBoxImage.Information,
                          MessageBoxResult.Cancel, MessageBoxOptions.None);
        else
          Util.MessageBox("Senha atualizada com sucesso.", "Lorsavan ValdeRix 4.0", MessageBoxButton.OK, MessageBoxImage.Information,
                          MessageBoxResult.Cancel, MessageBoxOptions.None);

          MarkNew(false);
          MarkDirty(false);
          // App.UserPassword is set to the object produced by serializing this instance and
          // deserializing it again, not to this instance itself.
          App.UserPassword = Util.DesserializeObject<UserPassword>(Util.SerializeObject(this));
      }
      catch (Exception err)
      {
        // Rollback is attempted only while the connection is still open; the connection is closed
        // right after Commit, so failures after that point skip it.
        if (App.Connection.State == System.Data.ConnectionState.Open)
        {
          if (localTransaction != null)
            localTransaction.Rollback();
          App.Connection.Close();
        }
        Util.ThrowProcError(err, MethodInfo.GetCurrentMethod());
      }
    }
    #endregion
  }
}
