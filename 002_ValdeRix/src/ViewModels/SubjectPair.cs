/*
 * Bindable pair of two subjects, each a name with an integer id, plus a selection flag. Each
 * setter raises PropertyChanged only when the value actually changes.
 */
namespace ValdeRix.ViewModels
{
  public class SubjectPair : ViewModelBase
  {
    //variables
    private string subject1;
    private int idSubject1;
    private string subject2;
    private int idSubject2;
    private bool m_Selected;

    public SubjectPair()
      : base()
    {
    }

    public string Subject1
    {
      get { return subject1; }
      set
      {
        if (value != subject1)
        {
          subject1 = value;
          OnPropertyChanged("Subject1");
        }
      }
    }

    public int IdSubject1
    {
      get { return idSubject1; }
      set
      {
        if (value != idSubject1)
        {
          idSubject1 = value;
          OnPropertyChanged("IdSubject1");
        }
      }
    }

    public string Subject2
    {
      get { return subject2; }
      set
      {
        if (value != subject2)
        {
          subject2 = value;
          OnPropertyChanged("Subject2");
        }
      }
    }

    public int IdSubject2
    {
      get { return idSubject2; }
      set
      {
        if (value != idSubject2)
        {
          idSubject2 = value;
          OnPropertyChanged("IdSubject2");
        }
      }
    }

    public bool Selected
    {
      get { return m_Selected; }
      set
      {
          if (m_Selected != value)
          {
            m_Selected = value;
            OnPropertyChanged("Selected");
          }
        }
      }

    /// <summary>
    /// Joins the two names with one space, so "A" and "B" give "A B"; C# concatenation treats null
    /// as empty, so a null Subject2 gives "A " with a trailing space.
    /// </summary>
    public override string ToString()
    {

      return Subject1 + " " + Subject2;
    }
  }
}
