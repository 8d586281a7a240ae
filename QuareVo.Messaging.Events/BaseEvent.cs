/*
 * Base for most events: each instance gets a new Guid Id and a UTC creation time fixed at
 * construction.
 */
using System;

namespace QuareVo.Messaging.Events
{
    public class BaseEvent
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public DateTime CreatedDateTime { get; init; } = DateTime.UtcNow;
    }
}
