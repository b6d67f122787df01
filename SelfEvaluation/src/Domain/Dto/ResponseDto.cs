/*
 * Flattens a Response into its id and its user's id; the mapping constructor needs response.User
 * to be set.
 */
using System.Web;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Dto
{
    public class ResponseDto
    {
        public int Id { get; set; }
        public int UserId { get; set; }

        public ResponseDto()
        {
            
        }
        public ResponseDto(Response response)
        {
            this.Id = response.Id;
            this.UserId = response.User.Id;
        }
    }
}
