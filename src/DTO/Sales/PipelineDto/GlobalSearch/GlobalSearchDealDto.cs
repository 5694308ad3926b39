/*
 * Search hit for a deal: the pipeline's name and optional id, a type label, and contact names as
 * plain strings. GlobalDealContactList holds just a name.
 */
using System;
using System.Collections.Generic;

namespace syreren.DTO.Sales.PipelineDto.GlobalSearch
{
    public class GlobalSearchDealDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string PipelineName { get; set; }
        public string Type { get; set; }
        public Guid? PipelineId { get; set; }
        public List<string> Contacts { get; set; }
    }
    public class GlobalDealContactList
    {
        public string Name { get; set; }
    }
   
}
