/*
 * Declares two contracts. One reports the Type of a named property. The other gives argument
 * access by position, by name or by several names, with integer readers that may take a default,
 * existence checks, a command string and an emptiness flag.
 */
using System;


namespace ALBELOR.Sys
{
    public interface IValueType
    {
        Type GetValueType(string property);
    }

	public interface IArguments
	{
		string this[int i]{get;}
		string this[string name]{get;}
        string this[params string[] names] { get; }
        int GetInt(int defaultval, string name);
        int GetInt(int defaultval, params string[] names);
        int GetInt(string name);
        int GetInt(params string[] names);
        bool Exists(string name);
        bool Exists(params string[] names);
		string Command{get;}
        bool IsEmpty{ get; }
    }
}
