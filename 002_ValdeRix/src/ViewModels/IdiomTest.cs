using System;

namespace ValdeRix.ViewModels {
    using System;
    using System.Text;
    using System.Text.RegularExpressions;
    using ValdeRix.ViewModels;

    using ValdeRix.Commands;
    using System.Windows;

    /// <summary>
    /// One fill-in-the-blank item: an expression with one word to guess, its translation as a clue,
    /// the user's answer, and an optional hint.
    /// </summary>
    public class IdiomTest : ViewModelBase {
        #region Construtor
        public IdiomTest(
            int _expressionId, 
            string _expression, 
            string _translation, 
            string _answer,
            int _ordinal, 
            DateTime _edate = default(DateTime)) {
            m_ExpressionId = _expressionId;
            originalExpression = _expression;
            this.translation = _translation;
            answer = _answer;
            ordinal = _ordinal;
            errorDate = _edate;
            commandDica = new RelayCommand(CommandDica_Executed);
        }
        
        #endregion

        #region Propriedades Somente Leitura

        public DateTime ErrorDate {
            get { return errorDate; }
        }

        /// <summary>
        /// Comando para ser utilizado se incluir botão 
        /// de dica para exemplo (por enquanto NÃO HAVERÁ!!!!)
        /// </summary>
        public RelayCommand CommandDica {
            get { return commandDica; }
        }

        /// <summary>
        /// Ordem da palavra na expressão para ser assinalada como teste.
        /// </summary>
        public int Ordinal {
            get { return ordinal; }
        }

        /// <summary>
        /// Expressão original sem a retirada de nenhuma palavra para teste.
        /// </summary>
        public string OriginalExpression {
            get { return originalExpression; }
        }

        /// <summary>
        /// Expressão com palavra assinalada (sendo removida para ser prenchida).
        /// </summary>
        public string MaskedExpression {
            // Lowercases the expression and replaces every occurrence of the answer as a whole
            // word with underscores of the same length; "Take it easy" with answer "easy" gives
            // "take it ____". The result is always fully lowercase.
            get { return Regex.Replace(originalExpression.ToLower(), @"(?<!\w)" + Regex.Escape(Answer.ToLower()) + @"(?!\w)", "".PadLeft(AnswerLength, '_')); }
        }

        /// <summary>
        /// Tradução (pista) para ser informada (texto correspondente à expressão original).
        /// </summary>
        public string Translation {
            get { return translation; }
        }

        #endregion

        public int ExpressionId {
            get { return m_ExpressionId; }
            set {
                if (m_ExpressionId != value) {
                    m_ExpressionId = value;
                }
            }
        }

        public string UserAnswer {
            get { return userAnswer; }
            set {
                if (userAnswer != value) {
                    userAnswer = value;
                    OnPropertyChanged("UserAnswer");
                }
            }
        }

        /// <summary>
        /// Palavra correta (resposta) para o teste.
        /// </summary>
        public string Answer {
            get { return answer; }
        }

        /// <summary>
        /// Definição se deve mostrar dica para a resposta (do la pla n)
        /// </summary>
        public bool ShowCue {
            get { return showCue; }
            set {
                if (value != showCue) {
                    showCue = value;
                    OnPropertyChanged("ShowCue");
                }
            }
        }

        /// <summary>
        /// Dica para resposta do exercício.
        /// </summary>
        public string Cue {
            // Shows " Dica " until the hint is requested. After that it keeps the first and last
            // letters and blanks the rest: "easy" gives "e__y". Answers of two characters or fewer
            // give an empty string.
            get {
                if (!showCue) return " Dica ";
                int answerLength = Answer.Length;
                // The builder is static and shared by all instances, so it is cleared and read
                // within this one getter.
                sb.Remove(0, sb.Length);

                if(answerLength>2) {
                    sb.Append(Answer.Substring(0, 1));
                    sb.Append("".PadLeft(answerLength - 2, '_'));
                    sb.Append(Answer.Substring(answerLength - 1, 1));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Tamanho da resposta.
        /// </summary>
        public int AnswerLength {
            get { return Answer.Length; }
        }


        /// <summary>
        /// Definição se o usuário acertou a palavra.
        /// </summary>
        public bool AnsweredOk {
            // Comparison ignores case and surrounding spaces.
            get { return Answer.ToUpper().Trim() == UserAnswer.ToUpper().Trim(); }
        }

        /// <summary>
        /// String contendo o resultado da prova.
        /// </summary>
        public string ResultString {
            // Text such as "easy (acertou)" or "easy (errou)"; empty while results are hidden.
            get { return ShowResults ? Answer.Trim()  + " (" + (AnsweredOk ? "acertou" : "errou") + ")" : ""; }
        }

        /// <summary>
        /// Definição se o resultado da resposta do teste
        /// deve ser exibida na expressão
        /// </summary>
        public bool ShowResults {
            get { return showResults; }
            set {
                if (showResults != value) {
                    showResults = value;
                    OnPropertyChanged("ShowResults");
                }
            }
        }

        #region Métodos
        static StringBuilder sb = new StringBuilder();
        #endregion

        #region Campos Particulares

        private DateTime errorDate;  // para determinar a data do erro
        private RelayCommand commandDica;
        private string originalExpression = "";
        private int ordinal;
        private string translation = "";
        private int m_ExpressionId;
        private string userAnswer = "";
        private string answer = "";
        private bool showCue;
        private bool showResults;

        #endregion

        #region Eventos Particulares

        /// <summary>
        /// The command only turns the hint on; nothing here turns it off again.
        /// </summary>
        void CommandDica_Executed(object args) {
            ShowCue = true;
        }

        #endregion
    }
}
