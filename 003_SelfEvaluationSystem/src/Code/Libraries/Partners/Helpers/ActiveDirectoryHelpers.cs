namespace SelfEvaluation.Plugins.Partners.Helpers
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.3038")]
	public delegate void AuthenticateCompletedEventHandler(object sender, AuthenticateCompletedEventArgs e);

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
