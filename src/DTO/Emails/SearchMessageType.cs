/*
 * Two-way email search choice with fixed numeric values 0 and 1.
 */
namespace syreren.DTO.Emails
{
    public enum SearchMessageType
    {
        All = 0,
        Selected = 1
    }
}
