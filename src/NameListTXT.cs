/*
 * Holds a list of name strings in its public NameList field.
 */
using System.Collections.Generic;

public class NameListTXT {
	public List<string> NameList;
}
