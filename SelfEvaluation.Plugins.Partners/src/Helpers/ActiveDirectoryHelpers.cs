/*
 * Lists logon session kinds as unsigned integer codes; 1 and 6 are unused.
 */
namespace SelfEvaluation.Plugins.Partners.Helpers
{
	public enum LogonSessionType : uint
	{
		ProviderDefault = 0,
		Interactive = 2,
		Network = 3,
		Batch = 4,
		Service = 5,
		Unlock = 7,
		NetworkCleartext = 8,
		NewCredentials = 9,
	}
}
