using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs a test body in a fresh load context: the game's static singletons start anew, as the engine
/// resets them between play sessions. The body's own assembly is loaded again in that context.
/// </summary>
public static class Fresh
{
    private static readonly string[] Own = { "Game", "UnityEngine", "Plugins", "example", "Game.Tests", "JetBrains.Annotations" };

    private sealed class Context : AssemblyLoadContext
    {
        public Context() : base("fresh", true) { }

        protected override Assembly Load(AssemblyName name) =>
            Array.IndexOf(Own, name.Name) < 0 ? null
                : LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
    }

    public static void Run(Action body)
    {
        var context = new Context();
        try
        {
            var method = (MethodInfo)context.LoadFromAssemblyName(body.Method.DeclaringType.Assembly.GetName())
                .ManifestModule.ResolveMethod(body.Method.MetadataToken);
            var target = method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType, true);
            // Values a [Theory] lambda captures (numbers, strings, enums) are carried over to the fresh copy.
            foreach (var field in body.Target?.GetType().GetFields() ?? Array.Empty<FieldInfo>())
            {
                var copy = method.DeclaringType.GetField(field.Name);
                if (field.FieldType.IsEnum) copy.SetValue(target, Enum.ToObject(copy.FieldType, field.GetValue(body.Target)));
                else if (field.FieldType.IsPrimitive || field.FieldType == typeof(string)) copy.SetValue(target, field.GetValue(body.Target));
            }
            method.Invoke(target, null);
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
        finally
        {
            context.Unload();
        }
    }
}
