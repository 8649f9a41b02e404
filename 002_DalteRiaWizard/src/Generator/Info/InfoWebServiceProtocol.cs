/*
 * Holds the web service protocol choice, POCO by default, and the UseBothOnServer flag, off by
 * default; Clone copies both into a new instance.
 */
namespace DalteRia.Wizard.Generator.Info
{
	public class InfoWebServiceProtocol : InfoBase
	{
		public WSProtocolType	ProtocoleType;
		public bool				UseBothOnServer;

		public InfoWebServiceProtocol()
		{
			ProtocoleType  = WSProtocolType.POCO;
			UseBothOnServer = false;
		}

		#region Clone
		protected InfoWebServiceProtocol(InfoWebServiceProtocol source) : base(source)
		{
			ProtocoleType   = source.ProtocoleType;
			UseBothOnServer = source.UseBothOnServer;
		}

		public override object Clone()
		{
			return new InfoWebServiceProtocol(this);
		}
		#endregion
	}
}
