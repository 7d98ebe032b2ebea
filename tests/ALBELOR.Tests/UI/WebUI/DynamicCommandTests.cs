/*
 * One test drives DynamicCommandHandler.Execute with a command name and a data object, and the
 * public Func methods assert on what they receive. The calls expect the name to match a method
 * regardless of case, the overload to be chosen by the data's type, and text after the name, as in
 * "fuNc3 info", to arrive as a further string argument.
 */
using ALBELOR.Sys;

using NUnit.Framework;

namespace ALBELOR.UI.Manager
{
	[TestFixture]
	public class DynamicCommandTests
	{

		[Test]
		public void Execute()
		{
			// The test expects float to reach Func1(float) and Person, which has no overload of
			// its own, to reach Func1(Command). It expects int to reach Func1(int) and decimal to
			// reach Func2(decimal).
			Exec("fUnc1", 1.0f);
			Exec("func1", new Person("müller"));
			Exec("fuNc1", 1);
			Exec("fUnc2", 3.0f);
			Exec("fUnc2", 4.0M);
			// func3text holds what Func3 expects as info: "info" when the name carries it, and
			// null when it does not.
			func3text = "info";
			Exec("fuNc3 info", 2.0f);
			func3text = null;
			Exec("fuNc3", 2.0f);
		}

		void Exec(string name, object obj)
		{
			// Each dispatch must report true; the assertions inside the called method check the
			// values passed.
			Assert.IsTrue(DynamicCommandHandler.Execute(this, new Command(name, obj), false));
		}

		public bool Func1(Command cmd)
		{
			Assert.AreEqual("müller", ((Person)cmd.Data).Name);
			return true;
		}

		private string func3text = null;

		private class Person
		{
			public string Name;

			public Person(string name)
			{
				Name = name;
			}
		}

		public void Func1(float x)
		{
			Assert.AreEqual(1f, x);
		}

		public void Func2(float x)
		{
			Assert.AreEqual(3f, x);
		}

		public void Func2(decimal x)
		{
			Assert.AreEqual(4.0M, x);
		}

		public void Func3(float x, string info)
		{
			Assert.AreEqual(2f, x);
			Assert.AreEqual(func3text, info);
		}

		public void Func1(int x)
		{
			Assert.AreEqual(1, x);
		}

	}
}
