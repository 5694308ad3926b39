/*
 * Column entry with an optional id and a key; isCustom starts as false rather than null.
 */
using System;

namespace syreren.DTO
{
    public class CustomFieldColumnsDto
    {
        public Guid? id { get; set; }
        public string key { get; set; }
        public bool? isCustom { get; set; } = false;
    }
}
