/*
 * Test result carrying a date alongside the base fields.
 */
using System;

namespace CyraRel.Models
{
    public class TestResponse : BaseResponse
    {
        public DateTime CurrenDate { get; set; }
    }
}
