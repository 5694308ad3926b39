// Out of the build (README): PipelineRepo.Boards.cs lines 313-350 of the first commit, an older CloneBoard (CS0111 with PipelineRepo.CloneBoard.cs, whose copy is built).
    /// <summary>
    /// to clone the board
    /// </summary>
    public async Task<ResponseType> CloneBoard(CloneBoardDto dto)
    {
        ResponseType response = new ResponseType();
        try
        {
            var board = await _context.Boards
                .Where(p => p.Id == dto.selectedBoardId)
                .FirstOrDefaultAsync();

            string cloneName = await GetBoardCloneName(board.Name, dto.pipelineId);

            var clonedBoard = new Board
            {
                Name = cloneName,
                Color = board.Color,
                Index = board.Index + 1,
                PipelineId = board.PipelineId
            };
            _context.Boards.Add(clonedBoard);

            await _context.SaveChangesAsync();

            response.Data = clonedBoard;
            response.StatusCode = 200;
            response.Message = "Board Cloned successfully.";
            return response;

        }
        catch (Exception ex)
        {
            response.StatusCode = 500;
            response.Message = ex.InnerException?.Message ?? ex.Message;
            return response;
        }
    }
