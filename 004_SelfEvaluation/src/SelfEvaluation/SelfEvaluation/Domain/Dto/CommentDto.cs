using System;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Dto {
	public class CommentDto {
		public int Id { get; set; }
		public int UserId { get; set; }
		public string UserDisplayName { get; set; }
		public int ResponseId { get; set; }
		public CommentDirection Direction { get; set; }
		public string Text { get; set; }
		public DateTime? CreatedOn { get; set; }
		public DateTime? ModifiedOn { get; set; }

		public CommentDto() {
		}

		public CommentDto(Comment comment) {
			Id = comment.Id;
			UserId = comment.User.Id;
			UserDisplayName = comment.User.DisplayName;
			ResponseId = comment.Response.Id;
			Direction = comment.Direction;
			Text = comment.Text;
			CreatedOn = comment.CreatedOn;
			ModifiedOn = comment.ModifiedOn;
		}
	}
}
