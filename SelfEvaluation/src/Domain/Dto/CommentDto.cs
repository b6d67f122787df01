/*
 * Copies a Comment, or one CommentRevision of it, into plain values, with the user and response
 * reduced to their ids and the user's display name. Either source must have its User and Response
 * set, or building the DTO throws.
 */
using System;
using SelfEvaluation.Domain.Entities;

namespace SelfEvaluation.Domain.Dto {
	public class CommentDto {
		public int Id { get; set; }
		public int UserId { get; set; }
		public string UserDisplayName { get; set; }
		public int ResponseId { get; set; }
		public CommentDirection Direction { get; set; }
		public CommentStatus Status { get; set; }
		public string Text { get; set; }
		public bool VisibleToFacultyMember { get; set; }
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
			Status = comment.Status;
			Text = comment.Text;
			VisibleToFacultyMember = comment.VisibleToFacultyMember;
			CreatedOn = comment.CreatedOn;
			ModifiedOn = comment.ModifiedOn;
		}

		/// <summary>
		/// A revision takes its Id and CreatedOn from its parent comment and uses its own Timestamp
		/// as ModifiedOn. A DTO built from history therefore reads like the comment as it stood at
		/// that revision.
		/// </summary>
		public CommentDto(CommentRevision revision) {
			Id = revision.Comment.Id;
			UserId = revision.User.Id;
			UserDisplayName = revision.User.DisplayName;
			ResponseId = revision.Response.Id;
			Direction = revision.Direction;
			Status = revision.Status;
			Text = revision.Text;
			VisibleToFacultyMember = revision.VisibleToFacultyMember;
			CreatedOn = revision.Comment.CreatedOn;
			ModifiedOn = revision.Timestamp;
		}
	}
}
