/*
 * Task item: an id, a name and whether it is checked off.
 */
using System;

namespace syreren.DTO
{
    public class TaskDto
    {
         public Guid Id { get; set; }
         public string Name { get; set; }
         public bool IsChecked { get; set; }
    }
}
