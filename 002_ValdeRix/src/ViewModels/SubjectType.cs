/*
 * Classes a subject as either a foreign language or a themes subject.
 */
namespace ValdeRix.ViewModels
{
    public enum SubjectType
    {
        SubjectTypeForeignLanguage,
        SubjectTypeThemes
    }
}
