/*
 * Three note target kinds numbered 0–2 by order; reordering shifts their numbers.
 */
namespace syreren.DTO.Global
{
    public enum NoteActionType
    {
        Organization,
        Contact,
        Product
    }
}
