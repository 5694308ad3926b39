// Out of the build (README): PipelineRepo.ChildrenAndAssignees.cs lines 40-185 and 263-450 of the first commit, old copies of CreatePipeline, UpdatePipeline, DeletePipeline, UpdateBoardPosition, EditpinPipeline and ClonePipeline written against another schema; the built copies are in PipelineRepo.Create/Update/Delete/BoardPosition/Pin/Clone.cs.
        public async Task<ResponseType> CreatePipeline(PipelineCreateDto pipelineDto)
        {

            if (!pipelineDto.IsVariation)
            {
                int numIndex = await _context.Pipelines.OrderByDescending(x => x.Index).Select(x => x.Index).FirstOrDefaultAsync();
                Pipeline pipeline = new Pipeline()
                {
                    UserId = await new ExtractParentId(_context).GetParentIdAsync(_jwt.ExtractUserId()),
                    Name = pipelineDto.Name,
                    ParentId = pipelineDto.ParentId,
                    Index = numIndex + 1
                };
                _context.Pipelines.Add(pipeline);

                await _context.SaveChangesAsync();

                if (pipelineDto.TeamIds.Count > 0)
                {
                    await AssignPipelineToTeams(pipelineDto.TeamIds, pipeline);
                }
                if (pipelineDto.UserIds.Count > 0)
                {
                    await AssignPipelineToUsers(pipelineDto.UserIds, pipeline);
                }

                Board board = new Board()
                {
                    PipelineId = pipeline.Id,
                    Name = "NEW LEAD",
                    Index = 1,
                    BoardType = BoardDto.BoardType.Draggable,
                    Color = "red"

                };

                Board boardComplete = new Board()
                {
                    PipelineId = pipeline.Id,
                    Name = "COMPLETED",
                    Index = 2,
                    BoardType = BoardDto.BoardType.CompleteBoard,
                    Color = "red"

                };
                Board boardLost = new Board()
                {
                    PipelineId = pipeline.Id,
                    Name = "LOST",
                    Index = 3,
                    BoardType = BoardDto.BoardType.FailedBoard,
                    Color = "red"

                };
                await _context.Boards.AddAsync(board);

                await _context.Boards.AddAsync(boardComplete);
                await _context.Boards.AddAsync(boardLost);
                await _context.SaveChangesAsync();

                return new ResponseType()
                {
                    Success = true,
                    Message = "Pipeline Stored Successfully",
                    Data = pipeline,
                    ResponseStatusCode = ResponseStatusCodes.OK,
                };
            }
            else
            {

                int numIndex = await _context.Pipelines.OrderByDescending(x => x.Index).Select(x => x.Index).FirstOrDefaultAsync();

                Pipeline pipeline = new Pipeline()
                {
                    UserId = await new ExtractParentId(_context).GetParentIdAsync(_jwt.ExtractUserId()),
                    Name = pipelineDto.Name,
                    ParentId = pipelineDto.ParentId,
                    Index = numIndex + 1
                };
                _context.Pipelines.Add(pipeline);

                await _context.SaveChangesAsync();

                if (pipelineDto.TeamIds.Count > 0)
                {
                    await AssignPipelineToTeams(pipelineDto.TeamIds, pipeline);
                }

                if (pipelineDto.UserIds.Count > 0)
                {
                    await AssignPipelineToUsers(pipelineDto.UserIds, pipeline);
                }


                var parentBoards = await _context.Boards.Where(b => b.PipelineId == pipelineDto.ParentId).ToListAsync();
                _context.Boards.AddRange(parentBoards.Select(b => new Board { PipelineId = pipeline.Id, Name = b.Name, Index = b.Index, BoardType = b.BoardType, Color = b.Color }));
                await _context.SaveChangesAsync();

                return new ResponseType()
                {
                    Success = true,
                    Message = "Pipeline Variation stored Successfully",
                    ResponseStatusCode = ResponseStatusCodes.OK,
                    Data = pipeline
                };
            }

        }

        public async Task<ResponseType> UpdatePipeline(UpdatePipelineDto updatePipelineDto)
        {
            Pipeline? pipeline = await _context.Pipelines.Include(x => x.PipelineTeams).Include(x => x.PipelineUsers).Where(x => x.Id == updatePipelineDto.Id).FirstOrDefaultAsync();

            if (pipeline == null)
            {
                return new ResponseType()
                {
                    Success = false,
                    Message = $"Pipeline with {updatePipelineDto.Id} this id does not exist",
                    ResponseStatusCode = ResponseStatusCodes.NotFound,
                    Data = null
                };
            }

            pipeline.Name = updatePipelineDto.UpdatedName;

            if (updatePipelineDto.TeamIds.Count == 0 && pipeline.PipelineTeams.Count > 0)
            {
                await RemoveAssignPipelineToTeams(pipeline);
            }
            else if (updatePipelineDto.TeamIds.Count > 0)
            {
                await RemoveAssignPipelineToTeams(pipeline);
                await AssignPipelineToTeams(updatePipelineDto.TeamIds, pipeline);
            }

            if (updatePipelineDto.UserIds.Count == 0 && pipeline.PipelineUsers.Count > 0)
            {
                await RemoveAssignPipelineToUsers(pipeline);
            }
            else if (updatePipelineDto.UserIds.Count > 0)
            {
                await RemoveAssignPipelineToUsers(pipeline);
                await AssignPipelineToUsers(updatePipelineDto.UserIds, pipeline);
            }

            _context.Pipelines.Update(pipeline);
            await _context.SaveChangesAsync();

            await UpdateChildPipelines(updatePipelineDto.Id, updatePipelineDto);

            return new ResponseType()
            {
                Success = true,
                Message = "Pipeline updated successfully.",
                Data = pipeline,
                ResponseStatusCode = ResponseStatusCodes.OK,
            };
        }
        public async Task<ResponseType> DeletePipeline(Guid Id)
        {
            var pipeline = await _context.Pipelines.Where(x => x.Id == Id).FirstOrDefaultAsync();

            if (pipeline == null)
            {
                return new ResponseType()
                {
                    Success = false,
                    Message = $"Pipeline with {Id} this id does not exist",
                    ResponseStatusCode = ResponseStatusCodes.NotFound,
                    Data = null
                };
            }

            _context.Pipelines.Remove(pipeline);
            await _context.SaveChangesAsync();

            return new ResponseType()
            {
                Success = true,
                Message = "Pipeline removed Successfully",
                ResponseStatusCode = ResponseStatusCodes.NoContent,
                Data = pipeline
            };

        }
        public async Task<DynamicResponseType<UpdatePipelineBoardPositionResponse>> UpdateBoardPosition(Guid pipelineId, UpdatePipelineBoardPositionRequestDto updatePipelineBoardPositionRequestDto)
        {
            try
            {
                bool updated = false;

                foreach (var board in updatePipelineBoardPositionRequestDto.UpdateIndexBoardDto)
                {

                    var boarddb = await _context.Boards.Where(b => b.Id == board.BoardId).FirstOrDefaultAsync();

                    if (boarddb is not null)
                    {
                        if (boarddb.Index != board.Index)
                        {
                            boarddb.Index = board.Index;


                            _context.Boards.Update(boarddb);
                            await _context.SaveChangesAsync();
                        }

                        updated = true;
                    }
                }

                if (updated)
                {
                    return new DynamicResponseType<UpdatePipelineBoardPositionResponse>()
                    {
                        Success = true,
                        ResponseStatusCode = ResponseStatusCodes.OK,
                        Message = "Updated Successfully",
                    };
                }
                else
                {
                    throw new Exception();
                }
            }
            catch (Exception ex)
            {

                throw;
            }
        }

        public async Task<ResponseType> EditpinPipeline(pinDto pinDto)
        {
            Pipeline p = await _context.Pipelines.Where(p => p.Id == pinDto.Id).FirstOrDefaultAsync();

            if (p is not null)
            {
                p.IsPin = pinDto.IsPin;
            }
            else
            {
                return new ResponseType()
                {
                    Success = false,
                    Message = $"Pipeline with {pinDto.Id} this id does not exist",
                    ResponseStatusCode = ResponseStatusCodes.NotFound,
                    Data = null
                };
            }
            _context.Pipelines.Update(p);

            await _context.SaveChangesAsync();

            return new ResponseType()
            {
                Success = true,
                Message = "Pipeline pin updated successfully",
                Data = p,
                ResponseStatusCode = ResponseStatusCodes.OK,
            };
        }
        public async Task<ResponseType> ClonePipeline(Guid pipelineId)
        {
            try
            {

                var sourcePipeline = await _context.Pipelines.Where(x => x.Id == pipelineId).FirstOrDefaultAsync();



                PipelineDto.PipelineDetailedDto pipelineDetailedDto = (PipelineDto.PipelineDetailedDto)(await GetPipeline(false, sourcePipeline.UserId)).Data;

                int numIndex = await _context.Pipelines.OrderByDescending(x => x.Index).Select(x => x.Index).FirstOrDefaultAsync();



                string ClonedPipelineName = await GetPipelineCloneName(sourcePipeline.Name);

                // Create a new pipeline with cloned data
                var clonedPipeline = new Pipeline
                {
                    Id = Guid.NewGuid(),
                    UserId = sourcePipeline.UserId,
                    Name = ClonedPipelineName,
                    IsPin = sourcePipeline.IsPin,
                    Index = numIndex + 1,
                    ParentId = sourcePipeline.ParentId,

                    Boards = pipelineDetailedDto.Boards.Select(b => new Board
                    {
                        Name = b.Name,
                        Index = b.Index,
                        IsDeleted = b.IsDeleted,
                        Color = b.Color,
                        BoardType = b.BoardType,
                        Deals = b.Deals.Select(d => new Deal
                        {
                            Title = d.Title,
                            ContactDeals = d.ContactDeals.Select(dc => new ContactDeal
                            {
                                Id = Guid.NewGuid(),
                                ContactId = dc.Contact.Id,
                                DealId = d.Id
                            }).ToList(),
                            DealTeams = d.DealTeams.Select(dc => new DealTeam
                            {
                                Id = Guid.NewGuid(),
                                Team = dc.Team,
                                DealId = d.Id
                            }).ToList(),
                            DealUsers = d.DealUsers.Select(dc => new DealUser
                            {
                                Id = Guid.NewGuid(),
                                User = dc.User,
                                DealId = d.Id
                            }).ToList(),
                            DealTags = d.Tags.Select(dc => new DealTag
                            {
                                Id = Guid.NewGuid(),
                                Tag = dc.Tag,
                                DealId = d.Id
                            }).ToList(),
                            DealProducts = d.Products.Select(dc => new DealProduct
                            {
                                Id = Guid.NewGuid(),
                                Product = dc.Product,
                                DealId = d.Id
                            }).ToList(),
                        }).ToList()
                    }).ToList()
                };

                _context.Pipelines.Add(clonedPipeline);


                await _context.SaveChangesAsync();

                AutoMapper.MapperConfiguration mapperConfiguration = new AutoMapper.MapperConfiguration(cfg => cfg.CreateMap<Pipeline, PipelineDto.PipelineWithoutBoardDto>());

                AutoMapper.IMapper mapper = mapperConfiguration.CreateMapper();
                var mapped_data = mapper.Map<PipelineDto.PipelineWithoutBoardDto>(clonedPipeline);

                return new ResponseType()
                {
                    Success = true,
                    Message = "Pipeline cloned successfully",
                    Data = mapped_data,
                    ResponseStatusCode = ResponseStatusCodes.OK,
                };
            }
            catch (Exception)
            {
                throw;
            }
        }

