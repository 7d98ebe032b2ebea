/*
 * Routes a Command to a public instance method of an owner object whose lowercased name equals the
 * command name, filling the method's parameters from the command. A sorted method table is built
 * once per type and cached in a static map under a lock. Execute walks from the owner's runtime
 * type through its base types and invokes at each level the first method whose arguments fit. A
 * handler taking only the Command can return false to pass the command on to the base type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace ALBELOR.UI.Manager
{
	public class DynamicCommandHandler
	{
        private class TypeCommandTable : Dictionary<Type, CommandTable>
        {}

        /// <summary>
        /// Shared by all threads and guarded by locking on itself in GetCommandMap.
        /// </summary>
        private static TypeCommandTable _TypeCommandMap = new TypeCommandTable();

        private class CommandInfo : IComparable<CommandInfo>
        {
            public MethodInfo MethodInfo;
            public ParameterInfo[] ParameterInfos;

            public string Name { get { return MethodInfo.Name.ToLower(); } }

            /// <summary>
            /// Fills at most two arguments. A first parameter of type Command takes the command
            /// itself. Otherwise the first slot takes Object if assignable, else Data, else
            /// Parameter; when the first slot was filled, Parameter goes to the second. For
            /// example, Goto(string s) with Object and Data null and Name "goto main" receives
            /// "main". A method without parameters matches any command; null is returned unless
            /// every parameter got a value.
            /// </summary>
            public object[] MatchArguments(Command cmd)
            {
                int n = ParameterInfos.Length;
                ArrayList args = new ArrayList();
                if (n > 0)
                {
                    ParameterInfo pi = ParameterInfos[0];
                    if (pi.ParameterType == typeof (Command))
                    {
                        args.Add(cmd);
                    }
                    else
                    {
                        if (!TryAddArgument(args, pi, cmd.Object, false))
                            TryAddArgument(args, pi, cmd.Data, false);

                        if (args.Count < n)
                        {
                            TryAddArgument(args, ParameterInfos[args.Count], cmd.Parameter, true);
                        }
                    }
                }
                if (args.Count < n) return null;
                return args.ToArray();
            }

            /// <summary>
            /// With throwOnError false, a failure is traced and false returned, which Execute
            /// stores in Result or, for a generic handler, reads as not handled.
            /// </summary>
            public object Invoke(object thisobj, object[] parameters, bool throwOnError)
            {
                try
                {
                    return MethodInfo.Invoke(thisobj, parameters);
                }
                catch (Exception x)
                {
                    if (throwOnError) throw;
                    Trace.WriteLine("error invoking " + MethodInfo + ":" + MethodInfo.Name + " on "
                                    + ((parameters == null) ? "null" : parameters.Length + " parameters: ") +x);
                    return false;
                }
            }

            /// <summary>
            /// Null fits only a string parameter and only when matchnullstring is set, so an absent
            /// Parameter can fill it; null Object or Data never match.
            /// </summary>
            private bool TryAddArgument(ArrayList args, ParameterInfo parameterInfo, object arg, bool matchnullstring)
            {
                Type ptype = parameterInfo.ParameterType;

                if ((arg == null && matchnullstring && ptype == typeof (string)) || 
                    (arg != null && ptype.IsAssignableFrom(arg.GetType())))
                {
                    args.Add(arg);
                    return true;
                }

                return false;
            }

            internal bool IsCommandMethod()
            {
                // Special names such as get_Name or op_Implicit are excluded, so accessors and
                // operators are never dispatched as commands.
                if (MethodInfo.IsSpecialName) return false;

                return true;
            }

            public CommandInfo(MethodInfo methodinfo)
            {
                MethodInfo = methodinfo;
                ParameterInfos = methodinfo.GetParameters();
                // A method with exactly one Command parameter is generic: Execute reads its bool
                // result as whether the command was handled.
                if (ParameterInfos != null && ParameterInfos.Length == 1 && ParameterInfos[0].ParameterType == typeof(Command))
                    _IsGenericCommandHandler = true;
            }

            bool _IsGenericCommandHandler = false;
            public bool IsGenericCommandHandler
            {
                get { return _IsGenericCommandHandler; }
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                foreach (ParameterInfo pi in ParameterInfos)
                {
                    if (sb.Length > 0) sb.Append(",");
                    sb.Append(" ");
                    sb.Append(pi.ParameterType.Name);
                    sb.Append(" ");
                    sb.Append(pi.Name);
                }
                return MethodInfo.ReflectedType + "." + MethodInfo.Name + "(" + sb + ")";
            }

            /// <summary>
            /// Orders by name, then more parameters first, then position by position, where a
            /// Command parameter sorts after any other type and parameter names settle the rest.
            /// Thus Foo(string a, string b) precedes Foo(string s), which precedes Foo(Command c).
            /// </summary>
            public int CompareTo(CommandInfo other)
            {
                int i = String.CompareOrdinal(Name, other.Name);
                if (i == 0)
                {
                    i = other.ParameterInfos.Length.CompareTo(this.ParameterInfos.Length);
                }
                if(i==0)
                {
                    for(int p = 0; p<ParameterInfos.Length ; p++)
                    {
                        ParameterInfo t = ParameterInfos[p];
                        ParameterInfo o = other.ParameterInfos[p];
                        if(t.ParameterType != o.ParameterType)
                        {
                            if(t.ParameterType == typeof(Command)) i = 1;
                            else if(o.ParameterType == typeof(Command)) i = -1;
                        }
                        if(i==0)
                        {
                            i = String.CompareOrdinal(t.Name, o.Name);
                        }
                        if(i != 0) break;
                    }
                }
                return i;
            }
        }

		private class CommandTable : List<CommandInfo>
		{
		}

        private static CommandTable GetCommandMap(Type type)
		{
		    CommandTable res;

			// The lock covers lookup and build together, so a type is never added twice.
			lock (_TypeCommandMap)
			{
				if (!_TypeCommandMap.TryGetValue(type, out res))
				{
					res = BuildCommandMap(type);
					_TypeCommandMap.Add(type, res);
				}
			}

			return res;
		}

        public static bool DebugCommands = false;

        /// <summary>
        /// DeclaredOnly keeps each table to one type's own methods; inherited ones are found when
        /// Execute reaches the base type.
        /// </summary>
        private static CommandTable BuildCommandMap(Type type)
		{
            if(DebugCommands) Trace.WriteLine("commands in " + type);
		    var res = new CommandTable();

			// now search for the individual methods
            foreach (MethodInfo methodinfo in type.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public))
			{
                var ci = new CommandInfo(methodinfo);

                if(ci.IsCommandMethod())
                {
                    if (DebugCommands) Trace.WriteLine(ci);
                    res.Add(ci);
                }
			}
            res.Sort();
            if(DebugCommands) Debug.WriteLine("----");
            return res;
		}

	    public static bool Execute(object owner, Command cmd, bool throwOnError = false)
		{
			if (cmd == null) 
                return false;

		    string cmdname = cmd.Name;
			// A null name returns false; afterwards "@" becomes "_", so "@sourceedit" reaches a
			// method named _sourceedit.
			if (cmdname == null) 
                return false;

            // try to replace @ with _
            cmdname = cmdname.Replace("@", "_");
            
            Type ownertype = owner.GetType();
			for (Type type = ownertype; type != null; type = type.BaseType)
			{
				CommandTable q = GetCommandMap(type);
	            CommandInfo exec = null;

                object[] parameters = null;
                // Because the table is sorted, the first entry with this name whose arguments fit
                // is the most specific one, and no later entry at this level is tried.
                foreach (CommandInfo ci in q)
                {
                    if(cmdname != ci.Name) continue;
                    parameters = ci.MatchArguments(cmd);
                    if (parameters != null)
                    {
                        exec = ci;
                        // look for the most specialized command 
                        break;
                    }
                }

                if(exec != null)
				{
					if (Manager.Application.DynamicCommandDebug) Trace.WriteLine("dynamic command call " + exec);
					object x = exec.Invoke(owner, parameters, throwOnError);
					// A non-generic handler always counts as handled, with its return value (null
					// for void) stored in Result. A generic handler stops the search unless it
					// returns false, in which case the base type is tried next.
					if (!exec.IsGenericCommandHandler)
					{
						cmd.Result = x;
						return true;
					}
					if (x is bool)
					{
						if ((bool)x)	return true;
					}
					else return true;
				}
			}
			return false;
		}
	}
}
