/*
 * Maps logon session kinds to uint codes; unassigned members count upward, e.g. Network=3,
 * NewCredentials=9.
 */
using System.Security.Principal;
using System.Security.Permissions;

namespace SelfEvaluation.Plugins.Priraria.Helpers
{
	public enum LogonSessionType:uint 
	{
		ProviderDefault = 0,
		Interactive = 2,
		Network,
		Batch,
		Service,
		Unlock = 7,
		NetworkCleartext,
		NewCredentials
	} 
}
