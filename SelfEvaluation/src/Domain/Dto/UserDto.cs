/*
 * Copies a User's Id and UserType into a flat object; a null user throws.
 */
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Dto
{
    public class UserDto
    {
        public int Id { get; set; }
        public string UserType { get; set; }

        public UserDto(User user)
        {
            Id = user.Id;
            UserType = user.UserType;
        }
    }
}
