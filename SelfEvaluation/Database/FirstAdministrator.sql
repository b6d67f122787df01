-- The first administrator, loaded after Schema.sql so that the site can be entered on a clean
-- start. User types are the text in Users.UserType; "System Administrator" needs no department,
-- delegates or workflow steps. Sign in as: admin
INSERT INTO Users (Login, FirstName, LastName, Email, UserType, EvaluationRequired, SecondaryEvaluationRequired, CanBeLinkedUser, CanAssumeDelegateRole, AbbreviatedReview, ResearchOnly, ExcludeFromWorkflow, ExcludeFromReminders)
VALUES ('admin', 'System', 'Administrator', 'admin@localhost', 'System Administrator', 'No', 'No', 0, 0, 0, 0, 0, 0)
GO
