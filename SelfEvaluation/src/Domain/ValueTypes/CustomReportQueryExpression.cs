/*
 * One condition in a custom report query. It names what is tested (scope, form object and fields,
 * review field or user field), the comparison operator, and a value in one of several typed slots.
 * It also carries optional open and close brackets and a boolean operator for chaining to the next
 * condition.
 */
using System;
using System.Collections.Generic;

namespace SelfEvaluation.Domain.ValueTypes
{
    public class CustomReportQueryExpression
    {
        public bool OpenBracket { get; set; }

        public string Scope { get; set; }

        public int? FormObjectId { get; set; }

        public List<int> FieldIds { get; set; }

        public string ReviewField { get; set; }

        public string UserField { get; set; }

        public string ComparisonOperator { get; set; }

        public bool? BoolValue { get; set; }

        public int? IntValue { get; set; }

        public int? ChoiceId { get; set; }

        public string StringValue { get; set; }

        public DateTime? DateTimeValue { get; set; }

        public bool CloseBracket { get; set; }

        public string BooleanOperator { get; set; }
    }
}
