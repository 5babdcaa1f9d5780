/*
 * A WPF control that asks the server for the device points under a tree node and shows them as a
 * bindable list, with one record optionally preselected. On the first Loaded event it builds an
 * empty list and, when both the owner node and the communicator exist, sends a request chosen by
 * the node's class. The reply callback filters the returned points by the include and exclude
 * class sets and by direction, then adds records. The filter properties must be set before the
 * control loads, because the list is built only once.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using WelneTro.MessageCommonStruct;
using WelneTro.Tree;
using WelneTro.UiMessage;
using WelneTro.UiObject;

namespace LanraBex.Windows.Controls
{
	public partial class DevicePointSelector : BaseUserControl
	{
		public static readonly DependencyProperty DevicePointRecordListProperty = DependencyProperty.Register("DevicePointRecordList", typeof(ObservableCollection<DevicePointRecord>), typeof(DevicePointSelector), new UIPropertyMetadata(null));

		public static readonly DependencyProperty SelectedDevicePointRecordProperty = DependencyProperty.Register("SelectedDevicePointRecord", typeof(DevicePointRecord), typeof(DevicePointSelector), new UIPropertyMetadata(null));

		public UiTreeDataNode OwnerDataNode { get; set;}

		public HashSet<UiClassID> DevicePointIncludeSet { get; set;}

		public HashSet<UiClassID> DevicePointExcludeSet { get; set;}

		public int? SelectDevicePointIndex { get; set;}

		public UiDevicePoint.IoDirection DirectionFilter { get; set;}

		public ObservableCollection<DevicePointRecord> DevicePointRecordList
		{
			get
			{
				return (ObservableCollection<DevicePointRecord>)GetValue(DevicePointRecordListProperty);
			}

			private set
			{
				SetValue(DevicePointRecordListProperty, value);
			}
		}

		public DevicePointRecord SelectedDevicePointRecord
		{
			get
			{
				return (DevicePointRecord)GetValue(SelectedDevicePointRecordProperty);
			}

			set
			{
				SetValue(SelectedDevicePointRecordProperty, value);
			}
		}

		public DevicePointSelector()
		{
			InitializeComponent();
			DirectionFilter = UiDevicePoint.IoDirection.IoDirection_ALL;
			Loaded += new RoutedEventHandler(DevicePointSelector_Loaded);
		}

		private void DevicePointSelector_Loaded(object sender, RoutedEventArgs e)
		{
			// Unsubscribing means a later Loaded event, such as when the control is placed in a
			// tree again, does not rebuild the list or send a second request.
			Loaded -= new RoutedEventHandler(DevicePointSelector_Loaded);
			Init();
		}

		private void Init()
		{
			// A new collection is assigned before any request is sent, so bindings have an empty
			// list even when no load happens.
			DevicePointRecordList = new ObservableCollection<DevicePointRecord>();
			if(OwnerDataNode != null && Communicator != null)
			{
				LoadDevicePoint(Communicator, OwnerDataNode);
			}
		}

		private void LoadDevicePoint(UiServerTcpCommunication communicator, UiTreeDataNode treeDataNode)
		{
			if(communicator != null && treeDataNode != null && treeDataNode.ObjectInfo != null)
			{
				// Nodes that are neither controllers nor device lines send no request and leave
				// the list empty.
				DevicePointRecordList.Clear();
				if(UiNameObject.IsDerivedFrom(treeDataNode.ObjectInfo.ObjectClassId, UiClassID.UIClassID_UiController))
				{
					UiMessageBag msgSnd = new UiMessageBag(9, communicator.TopLevelServerNO);
					msgSnd.MessageData.Add(UiObjectSaveMode.AllAtributteIncludes);
					msgSnd.MessageData.Add(new UiObjectIdentity(treeDataNode.ObjectInfo.ObjectClassId, treeDataNode.ObjectInfo.Id));
					msgSnd.MessageData.Add(new List<GetSpecialSubObjectsType> {new GetSpecialSubObjectsType {ClassID = UiClassID.UIClassID_UiObjectPoint, IsDerivedClass = true}});
					communicator.SendMessageBag(msgSnd, delegate (UiServerTcpCommunication comm, UiMessageBag msgRcv, UiMessageBag msgRst)
						{
							if(ResultCodeEnumJudgeHelper.IsSucceeded(msgRcv.Head.ErrorCode))
							{
								// The points are taken from the third item of the reply; if that
								// item is not a List<UiNameObject>, the as-cast gives null and
								// nothing is added.
								LoadDevicePoint(msgRcv.MessageData[2] as List<UiNameObject>);
							}
						});
				}
				else if(UiNameObject.IsDerivedFrom(treeDataNode.ObjectInfo.ObjectClassId, UiClassID.UIClassID_UiDeviceLine))
				{
					UiMessageBag msgSnd = new UiMessageBag(21, communicator.TopLevelServerNO);
					msgSnd.MessageData.Add(treeDataNode.ObjectInfo.Id);
					msgSnd.MessageData.Add(UiObjectSaveMode.AllAtributteIncludes);
					communicator.SendMessageBag(msgSnd, delegate (UiServerTcpCommunication comm, UiMessageBag msgRcv, UiMessageBag msgRst)
						{
							if(ResultCodeEnumJudgeHelper.IsSucceeded(msgRcv.Head.ErrorCode) && msgRcv.MessageData.Count == 2)
							{
								int deviceConfigNO = (int)msgRcv.MessageData[0];
								LoadDevicePoint(msgRcv.MessageData[1] as List<UiNameObject>);
							}
						});
				}
			}
		}

		private void LoadDevicePoint(List<UiNameObject> nameObjectList)
		{
			if(nameObjectList != null)
			{
				// The foreach casts each element to UiDevicePoint, so the list may hold only
				// device points or nulls; any other type throws InvalidCastException.
				foreach(UiDevicePoint devicePoint in nameObjectList)
				{
					if(devicePoint != null)
					{
						if(DevicePointExcludeSet == null || !DevicePointExcludeSet.Contains(devicePoint.ObjectClassId))
						{
							if(DevicePointIncludeSet == null || DevicePointIncludeSet.Contains(devicePoint.ObjectClassId))
							{
								// All of a point's direction bits must also be in DirectionFilter.
								// For example, a filter with only an input flag rejects a point
								// that has both input and output flags, because the AND removes
								// the output flag.
								if((devicePoint.Direction & DirectionFilter) == devicePoint.Direction)
								{
									DevicePointRecord devicePointRecord = new DevicePointRecord();
									devicePointRecord.DevicePoint = devicePoint;
									if(SelectDevicePointIndex.HasValue)
									{
										if(devicePointRecord.DevicePoint.Index == SelectDevicePointIndex.GetValueOrDefault() && SelectDevicePointIndex.HasValue)
										{
											// If several points share the wanted index, the last
											// one added stays selected.
											SelectedDevicePointRecord = devicePointRecord;
										}
									}
									DevicePointRecordList.Add(devicePointRecord);
								}
							}
						}
					}
				}
			}
		}
	}
}
