/*
 * Root node for text resources, whose children are the categories that hold at least one resource
 * of this node's Type. LoadChildren clears the children and runs one query against the resource
 * database. It adds one clean, non-new Category per row, then hooks collection and current-item
 * events and sorts the view by CategoryName. Later adds or removes mark this node as having a
 * changed child. A change of current item makes WPF re-evaluate command availability.
 */
using System;
using System.Text;
using System.Data.OleDb;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Reflection;

namespace ValdeRix.ViewModels
{
  [Serializable]
  public class TextResources : ResourceBase
  {
    public TextResources(ResourceBase _parent, bool lazyLoadChildren)
      : base(_parent, lazyLoadChildren)
    {
      MyInitializeThis();
    }

    /// <summary>
    /// Runs after deserialization, where the constructor is skipped, so Type is set again.
    /// </summary>
    [OnDeserialized]
    private void OnDesserialized(StreamingContext context)
    {
      MyInitializeThis();
    }

    private void MyInitializeThis()
    {
      Type = ResourceType.Text;
    }

    protected override void LoadChildren()
    {
      try
      {
        using (new WpfHourGlass())
        {
          //Load all categories with text resources and its contents
          //add all to Children
          (Children.SourceCollection as ObservableCollection<ResourceBase>).Clear();
          App.ResConnection.Open();
          OleDbDataReader dr;

          //Retrieve all categories from database
          string sql = "Select Distinct C.Id, C.Category From ResourceCategory As C Inner Join Resources As R ON (C.Id = R.CategoryId And R.Type = " + ((int)Type).ToString() + ")  Order by C.Category";

          dr = Util.GetResDataReader(sql, null);

          //Create Category Viewmodel
          while (dr.Read())
          {
            Category item = new Category(this, true);
            item.Id = dr.GetInt32(0);
            item.CategoryName = dr.GetString(1);
            item.Parent = this;
            // Rows loaded from the database are flagged as existing and unchanged, so they are not
            // treated as pending inserts or edits.
            item.MarkDirty(false);
            item.MarkNew(false);
            (Children.SourceCollection as ObservableCollection<ResourceBase>).Add(item);                        
          }

          dr.Close();
          App.ResConnection.Close();
          (Children.SourceCollection as ObservableCollection<ResourceBase>).CollectionChanged += OnCollectionViewChanged;
          Children.CurrentChanged += new EventHandler(OnCurrentChanged);
          Children.SortDescriptions.Add(new SortDescription("CategoryName", ListSortDirection.Ascending));
          OnPropertyChanged("Children");
        }
      }
      catch (Exception err)
      {
        Util.ThrowProcError(err, MethodInfo.GetCurrentMethod());
      }
      finally
      {
        // Closes the shared connection if an exception left it open before the Close inside the
        // try.
        if (App.ResConnection.State == System.Data.ConnectionState.Open)
          App.ResConnection.Close();
      }
    }

    private void OnCollectionViewChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      MarkChildChanged(true);
    }

    private void OnCurrentChanged(object sender, EventArgs e)
    {
      System.Windows.Input.CommandManager.InvalidateRequerySuggested();
    }
  }
}
