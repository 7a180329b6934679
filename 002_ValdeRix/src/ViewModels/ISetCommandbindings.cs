using System.Windows.Input;

namespace ValdeRix.ViewModels
{
    /// <summary>
    /// A view model whose command and input bindings CommandBindingsBehaviour copies to its element.
    /// </summary>
    public interface ISetCommandbindings
    {
        CommandBindingCollection CommandBindings { get; }
        InputBindingCollection InputBindings { get; }
    }
}
