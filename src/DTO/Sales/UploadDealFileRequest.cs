/*
 * Upload of a deal spreadsheet into a pipeline, given as .xls or .xlsx through the FileFormat
 * attribute. It can target a board named by a string id and carry optional user and team ids.
 */
using syreren.Utils.Validations;
using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;
using System;
using System.Collections.Generic;

namespace syreren.DTO.Sales
{
    public class UploadDealFileRequest
    {
        [Required]
        public Guid PipelineId { get; set; }
        public string? BoardId { get; set; }

        [Required]
        [FileFormat(".xls", ".xlsx")]
        public IFormFile DealFile { get; set; }
        public List<Guid>? UserIds {  get; set; }
        public List<Guid>? TeamIds {  get; set; }
    }
}
