// Out of the build (README): PipelineRepo.BoardPosition.cs lines 79-153 of the first commit, an older UpdatePipeline (CS0111 with PipelineRepo.Update.cs, whose copy is built; this one reads board fields the DTO does not have).

        public async Task<ResponseType> UpdatePipeline (UpdatePipelineDto updatePipelineDto)
        {
            var responseData = new ResponseType();
            var transaction = await _context.Database.BeginTransactionAsync();
            try
            {
                var userId = _jwt.ExtractUserId();
                var _extractParentId = new ExtractParentId(_context);
                var parentId = await _extractParentId.GetParentIdAsync(userId);
                Pipeline existingPipeline = await _context.Pipelines.FirstOrDefaultAsync(query => query.Id == updatePipelineDto.PipelineId && query.ParentId == parentId);
                if (existingPipeline == null)
                {
                    responseData.StatusCode = 404;
                    responseData.Message = "No such saved pipeline found!";
                    return responseData;
                }
                // The pipeline is tracked, so this rename is saved by the single SaveChangesAsync
                // below.
                existingPipeline.Name = updatePipelineDto.Name;
                foreach (var pipelineBoard in updatePipelineDto.Boards)
                {
                    // Each board in the request must already exist in this pipeline for the
                    // caller. Otherwise the rename is abandoned with a 404.
                    var existingBoard = await _context.Boards.FirstOrDefaultAsync(query => query.Id == pipelineBoard.BoardId && query.PipelineId == existingPipeline.Id && query.ParentId == parentId);
                    if (existingBoard == null)
                    {
                        await transaction.RollbackAsync();
                        responseData.StatusCode = 404;
                        responseData.Message = "There are conflicts with the provided board IDs; some of the provided board IDs are not in the current pipeline.";
                        return responseData;
                    }
                    existingBoard.Name = pipelineBoard.BoardName;
                }
                List<Guid> existingBoardIds = await _context.Boards.Where(query => query.PipelineId == existingPipeline.Id).Select(query => query.Id).ToListAsync();

                foreach (var board in updatePipelineDto.Boards)
                {
                    if (board.BoardId.Value == Guid.Empty)
                    {
                        await _context.Boards.AddAsync(new Board()
                        {
                            ParentId = parentId,
                            PipelineId = existingPipeline.Id,
                            Name = board.BoardName,
                        });
                    }
                    else if (!existingBoardIds.Contains(board.BoardId.Value))
                    {
                        var boardFromDb = await _context.Boards.SingleOrDefaultAsync(query => query.Id == board.BoardId.Value && query.ParentId == parentId);

                        boardFromDb.Name = board.BoardName;
                        _context.Boards.Update(boardFromDb);
                    }
                }

                // The pipeline name and all board names are written together in one save.
                await _context.SaveChangesAsync();
                await transaction.CommitAsync();
                responseData.StatusCode = 204;
                responseData.Message = "Pipeline updated successfully!";
                return responseData;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                responseData.StatusCode = 500;
                responseData.Message = ex.InnerException?.Message ?? ex.Message;
                return responseData;
            }
            finally
            {
                await transaction.DisposeAsync();
            }
        }
