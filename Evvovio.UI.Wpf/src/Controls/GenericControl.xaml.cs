/*
 * User control that builds its content from the metadata of the property its Data is bound to.
 * BuildControl reads the Data binding to find the source object and property path, then looks up
 * that property's metadata. A control builder factory then creates an editor bound back to this
 * control's Data, AlternativeData, IsReadonly and IsEnabled. If the binding has not resolved its
 * source, it logs a warning and leaves the content unchanged.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

using Serilog;

using Evvovio.Core;
using Evvovio.Core.Logging;
using Evvovio.Metadata;
using Evvovio.UI.Wpf.ControlBuilder;
using Evvovio.UI.Wpf.Extensions;
using Evvovio.Validation;

namespace Evvovio.UI.Wpf.Controls
{
	public partial class GenericControl : UserControl
	{
		private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

		/// <summary>
		/// Binds two-way by default so edits in the generated control flow back to the original
		/// source.
		/// </summary>
		public static readonly DependencyProperty DataProperty =
			DependencyProperty.Register(nameof(Data), typeof(object), typeof(GenericControl),
				new FrameworkPropertyMetadata
				{
					BindsTwoWayByDefault = true,
				});

		public static readonly DependencyProperty AlternativeDataProperty =
			DependencyProperty.Register(nameof(AlternativeData), typeof(object), typeof(GenericControl),
				new FrameworkPropertyMetadata
				{
					BindsTwoWayByDefault = true,
				});

		public static readonly DependencyProperty IsReadonlyProperty =
			DependencyProperty.Register(nameof(IsReadonly), typeof(bool), typeof(GenericControl),
				new FrameworkPropertyMetadata
				{
					BindsTwoWayByDefault = false,
				});

		public GenericControl()
		{
			InitializeComponent();
		}

		public object Data
		{
			get => GetValue(DataProperty);
			set => SetValue(DataProperty, value);
		}

		public object AlternativeData
		{
			get => GetValue(AlternativeDataProperty);
			set => SetValue(AlternativeDataProperty, value);
		}

		public bool IsReadonly
		{
			get => (bool)GetValue(IsReadonlyProperty);
			set => SetValue(IsReadonlyProperty, value);
		}

		public void BuildControl(IMetadataService metadataService, IControlBuilderFactory controlBuilderFactory)
		{
			ArgumentGuard.ThrowIfNull(metadataService, nameof(metadataService));
			ArgumentGuard.ThrowIfNull(controlBuilderFactory, nameof(controlBuilderFactory));

			var bindingExpression = GetBindingExpression(DataProperty);

			if (bindingExpression == null)
			{
				Log.Warning("There is no binding expression for GenericControl. No control instance is created");
				return;
			}

			// DataItem is the binding's resolved source object; it is null while the binding has
			// no source, e.g. before the DataContext is set.
			if (bindingExpression.DataItem == null)
			{
				Log.Warning("The binding for GenericControl has no resolved data item. No control instance is created");
				return;
			}

			// The path is used as one property name, so a dotted path such as Address.City finds
			// no property and stops here.
			PropertyInfo? sourceProperty = bindingExpression.DataItem.GetType().GetProperty(bindingExpression.ParentBinding.Path.Path);

			if (sourceProperty == null)
			{
				Log.Warning($"No property for type '{bindingExpression.DataItem.GetType()}' is found on path '{bindingExpression.ParentBinding.Path.Path}'. No control instance is created");
				return;
			}

			MemberMetadata? memberMetadata = metadataService.GetMetadata(sourceProperty);

			if (memberMetadata is null)
			{
				Log.Warning($"No metadata found for property {sourceProperty.DeclaringType!.FullName}.{sourceProperty.Name}. No control instance is created");
				return;
			}

			// The generated control binds to this control, not to the original source, so the Data
			// binding stays the only link to the source; async mode is copied from it.
			var bindings = new Bindings
			{
				DataBinding = new Binding(nameof(Data))
				{
					Source		= this,
					Mode		= BindingMode.TwoWay,
					IsAsync = bindingExpression.ParentBinding.IsAsync,
				},
				IsReadonlyBinding = new Binding(nameof(IsReadonly))
				{
					Source = this,
					Mode = BindingMode.OneWay
				},
				IsEnabledBinding = new Binding(nameof(IsEnabled))
				{
					Source = this,
					Mode = BindingMode.OneWay
				}
			};

			var alternativeBindingExpression = GetBindingExpression(AlternativeDataProperty);

			// AlternativeData gets a binding only when it is itself bound.
			if (alternativeBindingExpression != null)
			{
				bindings.AlternativeDataBinding =
					new Binding(nameof(AlternativeData))
					{
						Source		= this,
						Mode		= BindingMode.TwoWay,
						IsAsync = alternativeBindingExpression.ParentBinding.IsAsync,
					};
			}

			FrameworkElement control = controlBuilderFactory.BuildControl(memberMetadata, bindings);

			Content			= control;
			Background		= Brushes.Transparent;
		}
	}
}
