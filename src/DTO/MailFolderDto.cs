using System.Collections.Generic;

namespace syreren.DTO
{
    public class MailFolderDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Message UIDs are unsigned 32-bit values, as the List of uint type requires.
        /// </summary>
        public List<uint> UIDs { get; set; } // Unique Identifiers for messages in the folder
    }
}
