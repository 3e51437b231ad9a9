/*
 * Renders the detail view of one workflow item together with the transitions that can be run on it
 * from its current state. Initialize copies the layout's workflow by serializing and deserializing
 * it, loads the item's values into the copy, picks the permitted transitions and points the
 * group's transition entries at the copy's transitions. BuildRenderTree shows the item's image,
 * name and selected properties in one column. When transitions exist, it adds a form per
 * transition whose inputs write straight into the copy's properties, and each form's button passes
 * the group entry to RunMethod.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Services;
using Welrodex.Lib.Shared;
using Welrodex.Model.Helpers;
using Welrodex.Model.Services;
namespace Welrodex.Client.Lib.Shared.Widgets;

public class Details : PageWidgetBase
{
	/// <summary>
	/// The item being shown; BuildRenderTree renders nothing while this is null, so it must only
	/// become non-null once the other fields are ready.
	/// </summary>
	WorkflowItem? currentItem;
	/// <summary>
	/// Copy of LayoutItem.Workflow filled with this item's values; every input edits this copy
	/// rather than LayoutItem.Workflow.
	/// </summary>
	Workflow? _workflow;
	/// <summary>
	/// Status id of currentItem as reported by the layout workflow, compared with each transition's
	/// FromState.Id.
	/// </summary>
	int? activeState;
	/// <summary>
	/// Transitions of the copy that are listed in GroupTransitions and valid from the current
	/// state; an empty list widens the details column and hides the action column.
	/// </summary>
	IList<Transition>? availableTransitions;

	[Inject]
	private NetworkService NetworkService { get; set; }

	/// <summary>
	/// The steps after the currentItem assignment run without awaiting, so no render can see
	/// currentItem set while _workflow or availableTransitions are still unset.
	/// </summary>
	protected override async Task Initialize(WorkflowItem item)
	{
		await base.Initialize(item);
		currentItem = item;
		activeState = currentItem is not null ? LayoutItem.Workflow.GetActiveStatus(currentItem) : null;
		//clone the workflow
		var serializer = new WorkflowSerializer();
		// The serializer round trip yields a separate workflow object, which is given the Features
		// of the group workflow whose Url equals LayoutItem.WorkflowUrl.
		_workflow = serializer.Deserialize(serializer.Serialize(LayoutItem.Workflow),
			PageContext.Group.Workflows.FirstOrDefault(x => x.Item2.Url == LayoutItem.WorkflowUrl).Item1.Features);
		// The copy is linked to every other workflow in the group, leaving out the one with its
		// own Url.
		_workflow.SetRelated(PageContext.Group.Workflows.Select(x => x.Item2).Where(x => x.Url != _workflow.Url)
			.ToList());

		// Loads the item's values into the copy's properties so the form inputs start from them.
		_workflow.SetPropertyValues(currentItem);

		// With Id 5 and active state 3, only transitions whose FromState.Id is 3 qualify; with Id
		// 0, a new item, only transitions with no FromState qualify; any other Id yields none.
		availableTransitions = _workflow.Transitions
			.Where(x => GroupTransitions.Contains(x.Name))
			.Where(x =>
				Id > 0 && x.FromState?.Id == activeState || Id == 0 && x.FromState == null)
			.ToList();
		foreach (var transition in availableTransitions) foreach (var groupTransition in GroupTransitions[transition.Name]) groupTransition.Transition = transition; // the buttons run the clone's transitions, which hold the inputs
		// Triggers a render now that currentItem and the transition list are set.
		StateHasChanged();
	}

	/// <summary>
	/// Sequence numbers are fixed per source position so the renderer can diff consistently;
	/// reusing one for a different element would confuse the diff.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		if (currentItem == null) return;
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "row");
		builder.OpenElement(3, "div");
		// With any transition the details column is col-6 beside a col-6 action column; with none
		// it is col-12.
		builder.AddAttribute(4, "class", "col col-" + (availableTransitions.Any() ? 6 : 12));
		builder.OpenElement(6, "div");
		builder.AddAttribute(7, "class", "col col-auto");
		var image = currentItem.GetString("image");

		// The image element appears only when the item's "image" value is not blank, its src built
		// by GetBlobUrl.
		if (!string.IsNullOrWhiteSpace(image))
		{
			builder.OpenElement(9, "img");
			builder.AddAttribute(10, "class", "uploadImage");
			builder.AddAttribute(11, "src", NavigationManager.GetBlobUrl(image));
			builder.AddAttribute(12, "alt", "property image");
			builder.CloseElement();
		}

		builder.CloseElement();
		builder.AddMarkupContent(14, "\r\n\t\t");
		builder.OpenElement(15, "div");
		builder.AddAttribute(16, "class", "col");
		builder.OpenElement(18, "h1");
		builder.AddContent(20, currentItem.GetString("name"));
		builder.CloseElement();
		// An empty Widget.Properties list shows every property; otherwise only the named ones,
		// always excluding keys, addresses, Id, Status, Name, blobs, images and properties that
		// are not item properties.
		foreach (var property in _workflow.Properties.Where(p =>
			         (!LayoutItem.Widget.Properties.Any() || LayoutItem.Widget.Properties.Contains(p.Name)) &&
			         !(p is ForeignKeyProperty) && !(p is AddressProperty) && !(p is RestrictedAddressProperty) &&
			         p.Name != "Id" && p.Name != "Status" && p.Name != "Name" && !(p is BlobProperty) &&
			         !(p is ImageProperty) && p.IsItemProperty()))
		{
			builder.OpenElement(21, "p");
			builder.OpenElement(23, "b");
			builder.AddContent(25, property.Name);
			builder.AddContent(26, ":");
			builder.CloseElement();
			builder.AddMarkupContent(27, "\r\n\t\t\t\t\t");
			// The item value is read under the member-case form of the property name, and a null
			// shows as "-".
			builder.AddContent(28, currentItem.GetString(property.Name.ToMemberCase()) ?? "-");
			builder.AddContent(29, " ");
			// Money properties get the price character appended; others add an empty markup
			// string.
			builder.AddContent(30, property is MoneyProperty
				? (MarkupString)NetworkService.GetPriceCharacter(_workflow, PageContext.GetMetadata(_workflow))
				: default(MarkupString));
			builder.CloseElement();
		}

		builder.CloseElement();

		builder.CloseElement();
		if (availableTransitions.Any())
		{
			builder.OpenElement(31, "div");
			builder.AddAttribute(32, "class", "col col-6 row flowDetailsActions");
			builder.AddMarkupContent(34,
				"<div class=\"col col-12\"><h2>Available actions</h2></div>");
			foreach (var transition in availableTransitions)
			{
				foreach (var parameter in transition.Properties)
				{
					var structProperty = parameter as StructProperty;
					//In the case of a struct property flatten it
					var props = structProperty != null
						? structProperty.Members.ToList()
						: new[]
						{
							parameter,
						}.ToList();
					if (structProperty != null)
					{
						builder.OpenElement(35, "div");
						builder.AddAttribute(36, "class", "col col-12");
						builder.OpenElement(38, "h2");
						builder.AddContent(40, structProperty.Name);
						builder.CloseElement();
						builder.CloseElement();
					}

					foreach (var property in props)
					{
						builder.OpenElement(41, "div");
						builder.AddAttribute(42, "class", "col col-4 flowDetailsName");
						builder.OpenElement(44, "b");
						builder.AddContent(46, property.Name);
						builder.AddContent(47, ":");
						builder.CloseElement();
						builder.CloseElement();
						builder.AddMarkupContent(48, "\r\n\t\t\t\t\t\t");
						builder.OpenElement(49, "div");
						builder.AddAttribute(50, "class", "col col-8");
						if (property is EnumProperty enumProperty)
						{
							builder.OpenElement(52, "select");
							// The select's value is IntValue as text and each option's value is
							// its index, so option i stands for enum value i and SetTypedValue
							// receives that index.
							builder.AddAttribute(53, "value", enumProperty.IntValue.ToString());
							builder.AddAttribute(54, "onchange",
								EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
									enumProperty.SetTypedValue(e.Value)));
							for (int i = 0; i < enumProperty.EnumValues.Count; i++)
							{
								builder.OpenElement(56, "option");
								builder.AddAttribute(57, "value", i);
								builder.AddContent(59, enumProperty.EnumValues[i]);
								builder.CloseElement();
							}

							builder.CloseElement();
						}
						else if (property is BooleanProperty boolProperty)
						{
							// The checkbox writes its new state straight into BoolValue.
							builder.OpenComponent<Checkbox>(60);
							builder.AddAttribute(61, "IsChecked", boolProperty.BoolValue);
							builder.AddAttribute(62, "IsCheckedChanged",
								EventCallback.Factory.Create<bool>(this,
									__value => boolProperty.BoolValue = __value));
							builder.CloseComponent();
						}
						else if (property is BlobProperty blobProperty)
						{
							// Selecting a file calls Upload with the chosen blob property.
							builder.OpenComponent<InputFile>(63);
							builder.AddAttribute(64, "OnChange",
								EventCallback.Factory.Create<InputFileChangeEventArgs>(this,
									async e => await Upload(e, blobProperty)));
							builder.CloseComponent();
							if (!string.IsNullOrEmpty(blobProperty.Value))
							{
								// A preview appears only when the blob already holds a value: an
								// img for Image, a link for File, and nothing for other types.
								switch (blobProperty.Type)
								{
									case PropertyType.Image:
										builder.OpenElement(65, "img");
										builder.AddAttribute(66, "class", "uploadImage");
										builder.AddAttribute(67, "src", blobProperty.GetUrl());
										builder.AddAttribute(68, "alt", "property image");
										builder.CloseElement();
										break;
									case PropertyType.File:
										builder.OpenElement(70, "span");
										builder.AddContent(72, "File url: ");
										builder.OpenElement(73, "a");
										builder.AddAttribute(74, "href", blobProperty.GetUrl());
										builder.AddContent(76, blobProperty.GetUrl());
										builder.CloseElement();
										builder.CloseElement();
										break;
								}
							}
						}
						else
						{
							if (property is FloatProperty floatParameter)
							{
								builder.OpenElement(77, "input");
								builder.AddAttribute(78, "type", "text");
								builder.AddAttribute(79, "id", transition.Identifier);
								builder.AddAttribute(80, "placeholder", property.Name);
								builder.AddAttribute(81, "value",
									BindConverter.FormatValue(floatParameter.DecimalValue));
								// CreateBinder parses the text back into DecimalValue, and
								// SetUpdatesAttributeName marks "value" as the attribute this
								// handler updates.
								builder.AddAttribute(82, "onchange", EventCallback.Factory.CreateBinder(this,
									__value => floatParameter.DecimalValue = __value,
									floatParameter.DecimalValue));
								builder.SetUpdatesAttributeName("value");
								builder.CloseElement();
								if (floatParameter is MoneyProperty)
								{
									builder.OpenElement(84, "span");
									builder.AddAttribute(85, "class", "moneySign");
									builder.AddContent(87, (MarkupString)NetworkService.GetPriceCharacter(_workflow,
										PageContext.GetMetadata(LayoutItem.Workflow)));
									builder.CloseElement();
								}
							}
							else
							{
								builder.OpenElement(88, "input");
								builder.AddAttribute(89, "type",
									property.Type.ToInputType());
								// The HTML input type and any extra attributes are both derived
								// from the property's PropertyType.
								builder.AddMultipleAttributes(90, CustomInputAttributes(property.Type));
								builder.AddAttribute(91, "id", transition.Identifier);
								builder.AddAttribute(92, "placeholder", property.Name);
								builder.AddAttribute(93, "value", BindConverter.FormatValue(property.Value));
								builder.AddAttribute(94, "onchange", EventCallback.Factory.CreateBinder(this,
									__value => property.Value = __value,
									property.Value));
								builder.SetUpdatesAttributeName("value");
								builder.CloseElement();
							}
						}

						builder.CloseElement();
					}
				}

				// Each distinct value property of an In or Out payment gets one labelled row, so
				// two payments sharing a value property give a single row.
				foreach (var paymentValueProperty in transition.Payment.Where(x => x.FundsOrigin == PaymentFundsOrigin.In ||
						x.FundsOrigin == PaymentFundsOrigin.Out)
					.Select(x => x.ValueProperty).Distinct())
				{
					builder.OpenElement(96, "div");
					builder.AddAttribute(97, "class", "col col-4 flowDetailsName");
					builder.OpenElement(99, "b");
					builder.AddAttribute(100, "class",
						"payment");
					builder.AddContent(102, paymentValueProperty.Name);
					builder.AddContent(103, ":");
					builder.CloseElement();
					builder.CloseElement();
					builder.AddMarkupContent(104,
						"\r\n\t\t\t\t\t");
					builder.OpenElement(105, "div");
					builder.AddAttribute(106, "class", "col col-8");
					// When the transition already has a parameter of the same name, its input was
					// rendered above, so the row keeps only its label.
					if (!transition.Properties.Any(p =>
						    p.Name == paymentValueProperty.Name))
					{
						builder.OpenElement(108, "input");
						builder.AddAttribute(109, "id",
							transition.Identifier);
						builder.AddAttribute(110, "type",
							"text");
						builder.AddAttribute(111,
							"placeholder", paymentValueProperty.Name);
						builder.AddAttribute(112, "value",
							BindConverter.FormatValue(
								paymentValueProperty.DecimalValue));
						builder.AddAttribute(113, "onchange",
							EventCallback.Factory.CreateBinder(
								this, __value =>
									paymentValueProperty.DecimalValue =
										__value,
								paymentValueProperty.DecimalValue));
						builder.SetUpdatesAttributeName("value");
						builder.CloseElement();
						builder.AddMarkupContent(115,
							"\r\n\t\t\t\t\t\t\t");
						builder.OpenElement(116, "span");
						builder.AddAttribute(117, "class",
							"moneySign");
						builder.AddContent(119,
							(MarkupString)NetworkService
								?.GetPriceCharacter(_workflow,
									PageContext
										.GetMetadata(
											LayoutItem
												.Workflow)));
						builder.CloseElement();
					}

					builder.CloseElement();
				}

				builder.OpenElement(120, "div");
				builder.AddAttribute(121, "class", "col col-12");
				builder.OpenElement(123, "button");
				builder.AddAttribute(124, "class", "btnPrimary");
				// The button id is "btn_" plus the transition Identifier.
				builder.AddAttribute(125, "id", "btn_" + transition.Identifier);
				builder.AddAttribute(126, "onclick",
					EventCallback.Factory.Create<MouseEventArgs>(this,
						() => RunMethod(GroupTransitions[transition.Name].First())));
				builder.AddContent(128, transition.Name);
				builder.CloseElement();
				builder.CloseElement();
			}

			builder.CloseElement();
		}

		builder.CloseElement();
	}
}
