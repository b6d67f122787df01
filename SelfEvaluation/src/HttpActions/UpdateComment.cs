/*
 * Handles a comment edit sent as JSON. Only the comment's author, or a user who has that author
 * among their aliases, may make it; anyone else gets an HTTP 403. Every accepted request stores a
 * new CommentRevision built from the submitted values, while the Comment itself changes only in
 * the cases checked below. Both saves share one unit of work, and the revision is returned as a
 * CommentDto.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using SelfEvaluation.Domain;
using SelfEvaluation.Domain.Dto;
using SelfEvaluation.Domain.Entities;
using SelfEvaluation.Domain.Repositories;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.HttpActions
{
    public class UpdateComment : IHttpAction
    {
        public string Execute(NameValueCollection requestParams)
        {
            User loginUser = UserSession.Current.LoginUser;
            CommentDto dto = JsonHelper.Deserialize<CommentDto>(requestParams["comment"]);
            CommentRepository commentRepository = new CommentRepository();
            CommentRevisionRepository commentRevisionRepository = new CommentRevisionRepository();
            Comment comment = commentRepository.GetById(dto.Id);
            if (comment.User.Id != loginUser.Id && !loginUser.Aliases.Exists(x => x.Id == comment.User.Id))
            {
                throw new HttpException(403, "Forbidden");
            }
            CommentRevision revision = new CommentRevision();

            using (UnitOfWork unitOfWork = UnitOfWork.Start())
            {
                // The comment is overwritten when it is still Saved or when this edit submits it.
                // Example: a Submitted comment edited with status Saved keeps its text and status,
                // yet a revision with the new text and Saved status is still stored.
                if (comment.Status == CommentStatus.Saved || dto.Status == CommentStatus.Submitted)
                {
                    comment.Status = dto.Status;
                    comment.Text = dto.Text;
                    comment.VisibleToFacultyMember = dto.VisibleToFacultyMember;
                    comment.ModifiedOn = DateTime.Now;
                    commentRepository.Save(comment);
                }
                revision.Comment = comment;
                revision.Response = comment.Response;
                revision.User = comment.User;
                // The revision takes its status, text and visibility from the request, but its
                // direction, response and user from the stored comment.
                revision.Status = dto.Status;
                revision.Direction = comment.Direction;
                revision.Text = dto.Text;
                revision.VisibleToFacultyMember = dto.VisibleToFacultyMember;
                revision.Timestamp = DateTime.Now;
                commentRevisionRepository.Save(revision);
                unitOfWork.Commit();
            }
            CommentDto commentDto = new CommentDto(revision);
            return JsonHelper.Serialize(commentDto);
        }
    }
}
