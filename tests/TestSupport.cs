using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Mono.Data.Sqlite;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Lays out an install folder as the start script does, reaches the forms' private parts and
/// closes the message boxes that the code shows.
/// </summary>
public static class TestSupport
{
	static TestSupport()
	{
		// Mono reads this before its first registry access, so every test has a registry of its own.
		Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH",Path.Combine(Path.GetTempPath(),"knock-tests-"+Guid.NewGuid()));
	}

	/// <summary>A new install folder holding Data/ (template.mdb, knockitV2.mdb, the XML settings) and Messages/; returns the data path.</summary>
	public static string NewInstall()
	{
		string install = Path.Combine(Path.GetTempPath(),"knock-"+Guid.NewGuid().ToString("N"));
		string data = Path.Combine(install,"Data")+"/";
		Directory.CreateDirectory(data);
		Directory.CreateDirectory(Path.Combine(install,"Messages/Relay"));
		Directory.CreateDirectory(Path.Combine(install,"Messages/Retry"));
		string sql = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"template.sql"));
		Execute(data+"template.mdb",sql);
		File.Copy(data+"template.mdb",data+"knockitV2.mdb");
		foreach(string name in new string[]{"myXMLSettings.xsd","myXMLSettings.xml"})
		{
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,name),data+name);
		}
		RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\Caldenor Networks\\myDataPath");
		key.SetValue("DataPath",data);
		key.Close();
		return data;
	}

	public static void Execute(string file, string sql)
	{
		using(SqliteConnection connection = new SqliteConnection("Data Source="+file))
		{
			connection.Open();
			new SqliteCommand(sql,connection).ExecuteNonQuery();
		}
	}

	public static List<object[]> Query(string file, string sql)
	{
		List<object[]> rows = new List<object[]>();
		using(SqliteConnection connection = new SqliteConnection("Data Source="+file))
		{
			connection.Open();
			SqliteDataReader reader = new SqliteCommand(sql,connection).ExecuteReader();
			while(reader.Read())
			{
				object[] row = new object[reader.FieldCount];
				reader.GetValues(row);
				rows.Add(row);
			}
			reader.Close();
		}
		return rows;
	}

	public static T Get<T>(object target, string name)
	{
		return (T)Field(target,name).GetValue(target);
	}

	/// <summary>Sets a field of the target, or a static field where the target is a Type.</summary>
	public static void Set(object target, string name, object value)
	{
		Field(target,name).SetValue(target is Type ? null : target,value);
	}

	static FieldInfo Field(object target, string name)
	{
		Type type = target as Type ?? target.GetType();
		return type.GetField(name,BindingFlags.NonPublic|BindingFlags.Instance|BindingFlags.Static);
	}

	public static object Call(object target, string name, params object[] args)
	{
		foreach(MethodInfo method in target.GetType().GetMethods(BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Instance|BindingFlags.Static))
		{
			if(method.Name==name && method.GetParameters().Length==args.Length)
			{
				return method.Invoke(target,args);
			}
		}
		throw new MissingMethodException(name);
	}

	/// <summary>
	/// Starts a timer that closes each message box that opens, answering it with the given
	/// result, and records its text. Dispose the timer when the test is done.
	/// </summary>
	public static Timer CloseMessageBoxes(List<string> messages, DialogResult answer = DialogResult.OK)
	{
		Timer timer = new Timer();
		timer.Interval = 100;
		timer.Tick += delegate
		{
			foreach(Form form in new List<Form>(GetOpenForms()))
			{
				if(form.GetType().Name=="MessageBoxForm")
				{
					FieldInfo text = form.GetType().GetField("msgbox_text",BindingFlags.NonPublic|BindingFlags.Instance);
					messages.Add(text==null ? form.Text : (string)text.GetValue(form));
					form.DialogResult = answer;
					form.Close();
				}
			}
		};
		timer.Start();
		return timer;
	}

	public static IEnumerable<Form> GetOpenForms()
	{
		foreach(Form form in Application.OpenForms)
		{
			yield return form;
		}
	}
}
