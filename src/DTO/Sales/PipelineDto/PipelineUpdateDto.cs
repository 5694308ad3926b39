/*
 * Create and update bodies for a pipeline: a required name, a list of boards, and optional team
 * and user id lists. The create body may name a parent pipeline, and the update body names the
 * pipeline itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace syreren.DTO.Sales.PipelineDto
{
    public class PipelineCreateDto
    {
        /// <summary>
        /// DisplayName sets the label used for this field in validation messages.
        /// </summary>
        [DisplayName("parent pipeline")]
        public Guid? ParentPipelineId { get; set; }
        [Required]
        [DisplayName("name")]
        public string Name { get; set; }
        public List<BoradList> Boards { get; set; }
        public List<Guid>? TeamIds { get; set; }
        public List<Guid>? UserIds { get; set; }
    }
    public class UpdatePipelineDto
    {
        [Required]
        public Guid PipelineId { get; set; }
        [Required]
        public string Name { get; set; }
        public List<UpdateBoradList> Boards { get; set; }
        
        public List<Guid>? TeamIds { get; set; }
        
        public List<Guid>? UserIds { get; set; }
    }
}
