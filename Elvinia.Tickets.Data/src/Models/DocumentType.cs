/*
 * Kinds of legal documents, with Unknown as the zero default.
 */
namespace Elvinia.Tickets.Data.Models
{
    public enum DocumentType
    {
        Unknown,
        TermsOfUse,
        TermsOfUseBonuscard,
        PrivacyPolicy
    }
}
