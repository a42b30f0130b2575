// Remplaçant de Foundation (Mac Catalyst) : seuls les types et membres que l'app appelle.
namespace Foundation
{
	// Nom Objective-C d'une classe : l'hôte retrouve le délégué de scène par ce nom
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class RegisterAttribute(string name) : Attribute
	{
		public string Name { get; } = name;
	}

	public class NSObject
	{
		public virtual string Description => ToString();
	}

	public class NSUuid : NSObject
	{
		readonly Guid valeur;
		public NSUuid(Guid in_valeur) { valeur = in_valeur; }
		public string AsString() => valeur.ToString().ToUpperInvariant();
	}

	public class NSSet<T> : NSObject where T : NSObject
	{
		readonly HashSet<T> elements = new();
		public nuint Count => (nuint)elements.Count;
		internal void Add(T in_element) => elements.Add(in_element);
		internal void Remove(T in_element) => elements.Remove(in_element);
		public T[] ToArray() => elements.ToArray();
	}

	public class NSError : NSObject
	{
		public NSError(string in_domaine, nint in_code) { Domain = in_domaine; Code = in_code; }
		public string Domain { get; }
		public nint Code { get; }
		/// <summary>
		/// Only domain and code here; Foundation gives a readable localized message.
		/// </summary>
		public string LocalizedDescription => $"{Domain} ({Code})";
		public override string Description => LocalizedDescription;
	}

	public class NSUrl : NSObject
	{
		public NSUrl(string in_url) { AbsoluteString = in_url; }
		public string AbsoluteString { get; }
		public override string Description => AbsoluteString;
	}

	public class NSDictionary : NSObject
	{
	}
}
