/*
 * A parameterless yes/no check, so any state it tests must come from captured variables.
 */
namespace ValdeRix.ViewModels
{
    public delegate bool SimpleRuleDelegate();
}
