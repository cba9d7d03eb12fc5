/*
 * Chooses an IControlBuilder for a member from its metadata and asks it to build the editing
 * control. Builders sit in three tables, per member, per attribute type and per member type, and
 * GetControlBuilder searches them in that order. It then falls back to generic collection
 * definitions and Enum, and finally to a default entity builder. BuildControl adds the enabled
 * binding to any control built.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Serilog;

using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Core.Logging;
using Evvovio.Metadata;
using Evvovio.Metadata.Attributes;

namespace Evvovio.UI.Wpf.ControlBuilder
{
	public abstract class ControlBuilderFactoryBase : IControlBuilderFactory
	{
		private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

		private readonly Dictionary<MemberMetadata, IControlBuilder>	customControlBuilders		= new Dictionary<MemberMetadata, IControlBuilder>();
		private readonly Dictionary<Type, IControlBuilder>				controlBuildersByType		= new Dictionary<Type, IControlBuilder>();
		private readonly Dictionary<Type, IControlBuilder>				controlBuildersByAttribute	= new Dictionary<Type, IControlBuilder>();

		protected ControlBuilderFactoryBase()
		{

		}

		public IControlBuilder? DefaultEntityControlBuilder { get; set; }

		public virtual FrameworkElement BuildControl(MemberMetadata memberMetadata, Bindings bindings)
		{
			ArgumentGuard.ThrowIfNull(memberMetadata, nameof(memberMetadata));
			ArgumentGuard.ThrowIfNull(bindings, nameof(bindings));

			FrameworkElement? control = GetControlBuilder(memberMetadata)?.BuildControl(memberMetadata, bindings);

			if (control == null)
			{
				// With no builder, or a builder that gives no control, a warning is logged and
				// null is returned to the caller.
				Log.Warning("No control found for member " + memberMetadata.Name + " of type " + memberMetadata.DeclaringType.Name);
			}
			else if(bindings.IsEnabledBinding != null)
			{
				control.SetBinding(UIElement.IsEnabledProperty, bindings.IsEnabledBinding);
			}

			return control!;
		}

		public void RegisterControlBuilder(MemberMetadata memberMetadata, IControlBuilder controlBuilder)
		{
			ArgumentGuard.ThrowIfNull(memberMetadata, nameof(memberMetadata));
			ArgumentGuard.ThrowIfNull(controlBuilder, nameof(controlBuilder));

			// Add throws if the member is already registered, unlike the other registration
			// methods, which overwrite.
			customControlBuilders.Add(memberMetadata, controlBuilder);
		}

		public void RegisterControlBuilderByMemberType(Type memberType, IControlBuilder controlBuilder)
		{
			ArgumentGuard.ThrowIfNull(memberType, nameof(memberType));
			ArgumentGuard.ThrowIfNull(controlBuilder, nameof(controlBuilder));

			controlBuildersByType[memberType] = controlBuilder;

			// A plain value type also covers its nullable form unless that was registered earlier,
			// e.g. registering int also covers int?. Generic value types, int? itself among them,
			// are skipped, so a nullable is never wrapped again.
			if (memberType.IsValueType && !memberType.IsGenericType)
			{
				Type nullableType = typeof(Nullable<>).MakeGenericType(memberType);
				if (!controlBuildersByType.ContainsKey(nullableType))
				{
					// Register the same builder for the nullable type
					controlBuildersByType[nullableType] = controlBuilder;
				}
			}
		}


		public void RegisterControlBuilderByAttributeType<TAttribute>(IControlBuilder controlBuilder) where TAttribute : Attribute
		{
			ArgumentGuard.ThrowIfNull(controlBuilder, nameof(controlBuilder));

			controlBuildersByAttribute[typeof(TAttribute)] = controlBuilder;
		}

		public virtual IControlBuilder? GetControlBuilder(MemberMetadata memberMetadata)
		{
			ArgumentGuard.ThrowIfNull(memberMetadata, nameof(memberMetadata));

			if (customControlBuilders.TryGetValue(memberMetadata, out IControlBuilder? controlBuilder))
			{
				return controlBuilder;
			}

			foreach (var attribute in memberMetadata.Attributes)
			{
				// Metadata attibutes are ignored
				if (attribute is MemberMetadataAttribute)
				{
					continue;
				}

				if (controlBuildersByAttribute.TryGetValue(attribute.GetType(), out controlBuilder))
				{
					return controlBuilder;
				}
			}

			if (controlBuildersByType.TryGetValue(memberMetadata.MemberType, out controlBuilder))
			{
				return controlBuilder;
			}

			var memberType = memberMetadata.MemberType;

			// A generic collection, e.g. List<string>, is retried as its definition List<>; an
			// enum or nullable enum falls back to the builder registered for Enum.
			if (memberMetadata.IsCollection && memberMetadata.MemberType.IsGenericType)
			{
				memberType = memberMetadata.MemberType.GetGenericTypeDefinition();
			}
			else if (memberMetadata.MemberType.IsEnum || memberType.IsGenericTypeOf(typeof(Nullable<>)) && memberType.GetGenericArguments()[0].IsEnum)
			{
				memberType = typeof(Enum);
			}

			if (memberMetadata.MemberType != memberType && controlBuildersByType.TryGetValue(memberType, out controlBuilder))
			{
				return controlBuilder;
			}

			// Members with their own type metadata that are not enums, collections or complex
			// types use DefaultEntityControlBuilder, which may itself be null.
			if (memberMetadata.MemberTypeMetadata != null && !memberMetadata.MemberType.IsEnum && !memberMetadata.IsCollection && !memberMetadata.IsComplexType)
			{
				return DefaultEntityControlBuilder;
			}

			return null;
		}
	}
}
