/*
 * A data holder with one field, a list of gossip lines.
 */
using System.Collections.Generic;

public class BaseDialogObject
{
	public List<string> gossip;
}
