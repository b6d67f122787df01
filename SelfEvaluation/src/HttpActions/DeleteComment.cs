/*
 * Deletes a comment by id when the logged-in user is a System Administrator and returns the
 * deleted comment as a CommentDto. For any other user it changes nothing and returns null.
 */
using System.Collections.Specialized;
using System.Web;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Dto;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.HttpActions
{
    public class DeleteComment : IHttpAction
    {
        public string Execute(NameValueCollection requestParams)
        {
            User loginUser = UserSession.Current.LoginUser;
            int commentId = JsonHelper.Deserialize<int>(requestParams["commentId"]);
            if (loginUser.UserType == "System Administrator")
            {
                CommentRepository commentRepository = new CommentRepository();
                // The comment is loaded before the unit of work starts and is still used after
                // deletion to build the returned DTO, so the caller gets back what was removed.
                Comment comment = commentRepository.GetById(commentId);
                using (UnitOfWork unitOfWork = UnitOfWork.Start())
                {
                    commentRepository.Delete(comment);
                    unitOfWork.Commit();
                }
                CommentDto commentDto = new CommentDto(comment);
                return JsonHelper.Serialize(commentDto);
            }
            return null;
        }
    }
}
