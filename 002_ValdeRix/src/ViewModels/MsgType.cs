using System.ComponentModel;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// Kind of a message; stored in the Type column of Messages. The descriptions are what the
    /// editor lists.
    /// </summary>
    public enum MsgType
    {
        [Description("Texto")]
        Text,
        [Description("Imagem")]
        Image,
        [Description("Som")]
        Sound,
        [Description("Composta")]
        Composite
    }
}
