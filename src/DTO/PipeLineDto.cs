/*
 * Pipeline name with an optional deal count, which is null when no count is given.
 */
using System;

namespace syreren.DTO
{
    public class PipeLineDto
    {
        public String pipeLineName { get; set; }
        public int? dealsCount { get; set; }
    }   
}
