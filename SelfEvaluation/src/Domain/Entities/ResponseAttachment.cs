/*
 * A file attached to a single response value, holding its name, type, size, bytes and timestamps.
 * It has no key of its own, because its ResponseValueId comes from the linked ResponseValue.
 */
using System;

namespace SelfEvaluation.Domain.Entities
{
    public class ResponseAttachment
    {
        public virtual int ResponseValueId { get; set; }
        public virtual string Filename { get; set; }
        public virtual string Extension { get; set; }
        public virtual string Type { get; set; }
        public virtual int Size { get; set; }
        public virtual byte[] Data { get; set; }
        public virtual DateTime CreatedAt { get; set; }
        public virtual DateTime UpdatedAt { get; set; }
        public virtual ResponseValue ResponseValue { get; set; }
    }
}
