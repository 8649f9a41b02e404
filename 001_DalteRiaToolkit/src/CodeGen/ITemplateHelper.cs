/*
 * Exposes a settable template parser that code-generation helpers share.
 */
using DalteRia.Toolkit;

namespace DalteRia.Toolkit.CodeGen
{
	public interface ITemplateHelper
	{	
		TemplateParserBase TemplateParser {get;set;}
	}
}
