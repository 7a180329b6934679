
/*
 * Holds the state of one answer as three bindable properties: a float value, whether the user has
 * answered, and whether the answer is right. Each change is announced through OnPropertyChanged,
 * which this class inherits from ViewModelBase.
 */
namespace ValdeRix.ViewModels
{
    #region Respostas para perguntas em Testes, Cruzadas e Forcas
    public class AnswerBase : ViewModelBase
    {
        private float answerValue;
        private bool answeredByUser;
        private bool isRightAnswer;

        public AnswerBase ()
        {
        }

        /// <summary>
        /// Each setter compares before assigning. Setting the current value again therefore raises
        /// no PropertyChanged event, and bound views are not refreshed for nothing.
        /// </summary>
        public float AnswerValue
        {
            get { return answerValue; }
            set
            {
                if (value != answerValue)
                {
                    answerValue = value;
                    OnPropertyChanged("AnswerValue");
                }
            }
        }

        public bool AnsweredByUser
        {
            get { return answeredByUser; }
            set
            {
                if (value != answeredByUser)
                {
                    answeredByUser = value;
                    OnPropertyChanged("AnsweredByUser");
                }
            }
        }

        public bool IsRightAnswer
        {
            get { return isRightAnswer; }
            set
            {
                if (value != isRightAnswer)
                {
                    isRightAnswer = value;
                    OnPropertyChanged("IsRightAnswer");
                }
            }
        }
    }
    #endregion
}
