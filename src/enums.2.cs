namespace CBMCfg
{
	/// <summary>
	/// The values follow the depth of the model tree, from the IED (0) down to a basic attribute
	/// (6).
	/// </summary>
	internal enum ICDDataNodeTypes
	{
		eIEDNode  = 0,
		eLDNode   = 1,
		eLNNode   = 2,
		eDONode   = 3,
		eSDONode  = 4,
		eDANode   = 5,
		eBDANode  = 6
	};

	public enum HttpVerb {

		GET,
		POST,
		PUT,
		DELETE
	};
}
