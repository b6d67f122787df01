/*
 * Pairs a send status with the User it concerns.
 */
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.ValueTypes {
    public class SendEmailResult {
        public SendEmailStatus Status { get; set; }

        public User User { get; set; }
    }
}
