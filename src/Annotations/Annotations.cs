using System;

namespace CALRIRIX.Business.Annotations
{
    /// <summary>
    /// A code analysis marker. Equality depends only on Required, so two instances with the same
    /// flag compare equal.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple=false, Inherited=true)]
    public sealed class LocalizationRequiredAttribute : Attribute {

        /// <summary>
        /// With no argument, localization counts as required.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true) {
        }

        public LocalizationRequiredAttribute(bool required) {
            Required = required;
        }

        /// <summary>
        /// Indicates whether the marked element should be localized.
        /// <example><code>
        /// [LocalizationRequiredAttribute(true)]
        /// public class Foo {
        ///   private string str = "my string"; // Warning: Localizable string
        /// }
        /// </code></example>
        /// </summary>
        [UsedImplicitly]
        public bool Required { get; private set; }

        public override bool Equals( object obj ) {
            LocalizationRequiredAttribute attribute = obj as LocalizationRequiredAttribute;

            return attribute != null && attribute.Required == this.Required;
        }

        /// <summary>
        /// The base hash is kept, so two equal instances may still hash differently. Equals and
        /// hash-based lookups can disagree.
        /// </summary>
        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }


	/// <summary>
	/// Indicates that the marked method builds string by format pattern and (optional) arguments.
	/// Parameter, which contains format string, should be given in constructor. The format string
	/// should be in <see cref="IFormattable"/>-like form
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = false,
	  Inherited = true)]
	public sealed class StringFormatMethodAttribute : Attribute
	{
		/// <summary>
		/// Specifies which parameter of an annotated method should be treated as format - string
		/// </summary>
		public StringFormatMethodAttribute(string formatParameterName)
		{
			FormatParameterName = formatParameterName;
		}

		/// <summary>
		/// Gets format parameter name
		/// </summary>
		[UsedImplicitly]
		public string FormatParameterName { get; private set; }
	}


	/// <summary>
	/// Indicates the value of the marked element could be obtained using reflection.
	/// Use optional constructor arguments to specify how exactly
	/// </summary>
	[AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
	public sealed class InvokerParameterNameAttribute : Attribute
	{
		///<summary>
		///¬ызывает параметрический конструктор базового класса <see cref="T:System.Attribute"></see>.
		///</summary>
		public InvokerParameterNameAttribute()
		{
		}
	}

	/// <summary>
	/// Marks a method that raises property change notifications. ParameterName stays null when the
	/// constructor without arguments is used.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
	{
		public NotifyPropertyChangedInvocatorAttribute()
		{
		}
		
		public NotifyPropertyChangedInvocatorAttribute(string parameterName)
		{
			ParameterName = parameterName;
		}

		[UsedImplicitly]
		public string ParameterName { get; private set; }
	}

	///<summary>¬ведите атрибут, указывающий, что метод, свойство, поле, параметр или делегат могут принимать пустые ссылки.</summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property |
	  AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate,
	  AllowMultiple = false, Inherited = true)]
	public sealed class CanBeNullAttribute : Attribute
	{
		///<summary>
		///¬ызывает параметрический конструктор базового класса <see cref="T:System.Attribute"></see>.
		///</summary>
		public CanBeNullAttribute()
		{
		}
	}

	///<summary>¬ведите атрибут, указывающий, что метод, свойство, поле, параметр или делегат не могут принимать пустые ссылки.</summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property |
	  AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Delegate,
	  AllowMultiple = false, Inherited = true)]
	public sealed class NotNullAttribute : Attribute
	{
		///<summary>
		///¬ызывает параметрический конструктор базового класса <see cref="T:System.Attribute"></see>.
		///</summary>
		public NotNullAttribute()
		{
		}
	}
}
