/*
 * Read models for pipelines. PipelineUpdateDto takes a new name. ViewPipelineDto and
 * PipelineChildrens describe a pipeline with its boards, teams, users and pin flag. The import
 * responses list a pipeline's boards and its child pipelines with their boards. Nesting goes one
 * level deep, because no child type carries a Children list of its own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace syreren.DTO.Sales.PipelineDto
{
    public class PipelineUpdateDto
    {
        [Required]
        public string Name { get; set; }
    }
    public class ViewPipelineDto
    {
        public Guid Id { get; set; }
        public int Index { get; set; }
        public string Name { get; set; }
        public bool IsPin { get; set; }
        /// <summary>
        /// Boards has no initializer and stays null unless set, while the three lists below start
        /// empty.
        /// </summary>
        public List<ViewImportBoardDto> Boards { get; set; }
        /// <summary>
        /// Starting as an empty list means it serializes as [] rather than null when nothing is
        /// added.
        /// </summary>
        public List<PipelineTeamDto> Teams { get; set; } = new List<PipelineTeamDto>();
        public List<PipelineUserDto> Users { get; set; } = new List<PipelineUserDto>();
        public List<PipelineChildrens> Children { get; set; } = new List<PipelineChildrens>();
    }
    public class ViewImportBoardDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
    public class PipelineTeamDto
    {
        public Guid TeamId { get; set; }
        public string Name { get; set; }
    }
    public class PipelineUserDto
    {
        public Guid UserId { get; set; }
        public string Name { get; set; }
    }
    public class PipelineChildrens
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsPin { get; set; }
        /// <summary>
        /// Nullable, so a child may be listed without a parent id filled in.
        /// </summary>
        public Guid? ParentId { get; set; }
        public List<ViewImportBoardDto> Boards { get; set; }
        public List<PipelineTeamDto> Teams { get; set; } = new List<PipelineTeamDto>();
        public List<PipelineUserDto> Users { get; set; } = new List<PipelineUserDto>();
    }
    public class ImportViewDealPipelineResponse
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Unlike ViewPipelineForImportResponse, this type gives Children no initializer, so it may
        /// be null.
        /// </summary>
        public List<ImportViewBoardResponse> Boards { get; set; }
        public List<ImportViewDealChildrenPipelineResponse> Children { get; set; }
    }
    public class ImportViewDealChildrenPipelineResponse
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<ImportViewBoardResponse> Boards { get; set; }
    }
    public class ImportViewBoardResponse
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class ViewPipelineForImportResponse 
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<ViewImportBoardDto> Boards { get; set; }
        /// <summary>
        /// Starts empty, so a pipeline with no children yields an empty list.
        /// </summary>
        public List<ImportParentChildResponse> Children { get; set; } = new List<ImportParentChildResponse>();
    }
    public class ImportParentChildResponse
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<ViewImportBoardDto> Boards { get; set; }
    }
}
