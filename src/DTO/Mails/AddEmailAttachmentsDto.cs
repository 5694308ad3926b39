/*
 * Holds one uploaded form file alongside a Guid.
 */
using System.ComponentModel.DataAnnotations;
using syreren.Utils.Enums;
using Microsoft.AspNetCore.Http;

namespace syreren.DTO.Mails
{

    public class AddEmailAttachmentsDto
    {
        public Guid Uid { get; set; }
        /// <summary>
        /// Starts null despite its non-nullable type.
        /// </summary>
        public IFormFile File { get; set; } = null!;
    }
}
