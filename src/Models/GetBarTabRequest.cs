/*
 * Request for one bar tab by its number.
 */
using System;

namespace CyraRel.Models
{
    public class GetBarTabRequest : BaseRequest
    {
        public Int64 BarTabNumber { get; set; }
    }
}
