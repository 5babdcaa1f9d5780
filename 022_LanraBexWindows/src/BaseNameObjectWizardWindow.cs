/*
 * Lets a wizard window create a new server-side object or edit an existing one, then submit it
 * back through the TCP communicator. Each constructor sets ServerNO, the create-or-modify flag and
 * the communicator. In create mode a constructor builds or takes an object with Id -1; otherwise
 * it sends an object-get request and stores the returned object as both m_nameObject and the
 * wizard's initiator, which the pages read through GetWizardParameters. Finished then sends either
 * an add request (with the container identity) or a modify request and shows a localized result
 * dialog. It raises NameObjectChanged on success and reports the outcome to the caller's callback
 * from the dialog's callback.
 */
using System;
using System.Collections.Generic;
using WelneTro.Utility.MultiLanguage;
using WelneTro.UiObject;
using WelneTro.UiMessage;
using System.Diagnostics.CodeAnalysis;
using WelneTro.Common;
using WelneTro;
using System.Threading;
using WelneTro.MessageCommonStruct;

namespace LanraBex.Windows
{
    /// <summary>
    /// Carries a DataTable through an event; the setter is private, so the table reference is fixed
    /// at construction.
    /// </summary>
    public class ReportDataProcessingEventArgs : EventArgs
    {
        public System.Data.DataTable ProcessingData { get; private set; }

        public ReportDataProcessingEventArgs(System.Data.DataTable dataTable)
        {
            ProcessingData = dataTable;
        }
    }
    /// <summary>
    /// Carries a file path through an event; unlike the processing args, FilePath stays settable
    /// after construction.
    /// </summary>
    public class ReportDataSaveEventArgs : EventArgs
    {
        public String FilePath { get; set; }

        public ReportDataSaveEventArgs(String filePath)
        {
            FilePath = filePath;
        }
    }

    public class BaseNameObjectWizardWindow : BaseWizardWindow
    {
        /// <summary>
        /// Object being created or edited; in edit mode it stays null until a fetch reply supplies
        /// it, and while it is null Finished returns without sending anything.
        /// </summary>
        protected UiNameObject m_nameObject;
        public UiServerTcpCommunication Communicator
        {
            get { return m_communicator; }
            set { m_communicator = value; }
        }
        /// <summary>
        /// Set only by the displayer-based constructor; Finished uses it to copy the server's
        /// FullName back to the displayed item after a modify.
        /// </summary>
        protected ItemNameObjectDisplayer m_nameObjectModifying;
        protected UiServerTcpCommunication m_communicator;
        public UiServerNO ServerNO { get; private set; }
        AutoResetEvent waitHandler = new AutoResetEvent(false);

        bool m_bGetObject = false;

        /// <summary>
        /// Container the new object is added under, sent only with the add request; the third
        /// constructor leaves it at Empty.
        /// </summary>
        protected UiObjectIdentity m_containerIdentity = UiObjectIdentity.Empty;

        /// <summary>
        /// An id of -1 selects create mode: a blank object of classId is built locally and nothing
        /// is sent. Any other id requests that object from the server without waiting, so
        /// m_nameObject and the first page are filled in from the reply callback; for example, id
        /// 42 leaves m_nameObject null until a reply with a non-empty object list is handled.
        /// </summary>
        public BaseNameObjectWizardWindow(UiServerTcpCommunication communicator, UiServerNO serverNO, UiClassID classId, Int32 id = -1, UiClassID containerClassId = UiClassID.Invalid, Int32 containerId = -1)
        {
            ServerNO = serverNO;
            m_isCreate = id == -1;
            m_communicator = communicator;
            m_containerIdentity = new UiObjectIdentity(containerClassId, containerId);
            if (m_isCreate)
            {
                m_nameObject = UiNameObject.CreateObject(classId);
                m_nameObject.Id = -1;
                m_nameObject.ServerNO = ServerNO;
                // The initiator is what GetWizardParameters hands to every page, so it must point
                // at the same object that Finished sends.
                m_initiator = m_nameObject;
            }
            else
            {
                if (m_communicator != null)
                {
                    UiMessageBag sendBag = new UiMessageBag((Int32)UiWorkStation.MSG_OBJECT_GET, ServerNO);
                    sendBag.MessageData.Add(UiObjectSaveMode.Default);
                    sendBag.MessageData.Add(new List<UiObjectIdentity>() { new UiObjectIdentity(classId, id) });

                    m_communicator.SendMessageBag(sendBag, delegate(UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag rstMsg)
                    {
                        if (rndMsg.Head.ErrorCode == ResponseError.OK)
                        {
                            // MessageData[1] holds the returned objects; an empty list or an error
                            // code leaves the window without an object.
                            if (((List<UiNameObject>)rndMsg.MessageData[1]).Count > 0)
                            {
                                m_nameObject = ((List<UiNameObject>)rndMsg.MessageData[1])[0];
                                m_initiator = m_nameObject;
                                // If pages already exist when the reply is handled, the first one
                                // is re-entered with the fetched object and the header is
                                // refreshed from it.
                                if (m_mainControlList.Count > 0)
                                {
                                    m_mainControlList[0].EnterPage(m_initiator);
                                    Header = m_mainControlList[0].WizardContentTitle;
                                }
                            }
                        }
                    });
                }
            }
            m_bGetObject = true;
        }

        /// <summary>
        /// Same create-or-fetch logic as the id-based constructor, keyed on nameObject.Id; in
        /// create mode the caller's instance itself is used and its Id and ServerNO are
        /// overwritten, while in edit mode only its class id and id are used to fetch a fresh copy.
        /// </summary>
        public BaseNameObjectWizardWindow(UiServerTcpCommunication communicator, UiServerNO serverNO, UiNameObject nameObject, UiClassID containerClassId = UiClassID.Invalid, Int32 containerId = -1)
        {
            ServerNO = serverNO;
            m_isCreate = nameObject.Id == -1;
            m_communicator = communicator;
            m_containerIdentity = new UiObjectIdentity(containerClassId, containerId);
            if (m_isCreate)
            {
                m_nameObject = nameObject;
                m_nameObject.Id = -1;
                m_nameObject.ServerNO = ServerNO;
                m_initiator = m_nameObject;
            }
            else
            {
                if (m_communicator != null)
                {
                    UiMessageBag sendBag = new UiMessageBag((Int32)UiWorkStation.MSG_OBJECT_GET, ServerNO);
                    sendBag.MessageData.Add(UiObjectSaveMode.Default);
                    sendBag.MessageData.Add(new List<UiObjectIdentity>() { new UiObjectIdentity(nameObject.ObjectClassId, nameObject.Id) });

                    m_communicator.SendMessageBag(sendBag, delegate(UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag rstMsg)
                    {
                        if (rndMsg.Head.ErrorCode == ResponseError.OK)
                        {
                            if (((List<UiNameObject>)rndMsg.MessageData[1]).Count > 0)
                            {
                                m_nameObject = ((List<UiNameObject>)rndMsg.MessageData[1])[0];
                                m_initiator = m_nameObject;
                                if (m_mainControlList.Count > 0)
                                {
                                    m_mainControlList[0].EnterPage(m_initiator);
                                    Header = m_mainControlList[0].WizardContentTitle;
                                }
                            }
                        }
                    });
                }
            }
            m_bGetObject = true;
        }

        /// <summary>
        /// Edit-only constructor that waits for the fetch: it sends the get request, then pumps UI
        /// events in 10 ms steps until the reply callback sets bGetInfoCompleted. If no object came
        /// back, it shows the error text and closes the window before returning.
        /// </summary>
        public BaseNameObjectWizardWindow(UiServerTcpCommunication communicator, UiServerNO serverNO, ItemNameObjectDisplayer nameObject)
        {
            Int32 count = 0;
            Boolean bGetNameObjectSucceed = false;
            Boolean bGetInfoCompleted = false;
            ServerNO = serverNO;
            m_isCreate = false;
            // Stays OK unless the reply reports a header error or a per-object result; it supplies
            // the error text shown when the fetch fails.
            ResponseError rtnError = ResponseError.OK;

            m_communicator = communicator;
            if (m_communicator != null && nameObject != null)
            {
                m_nameObjectModifying = nameObject;
                UiMessageBag sendBag = new UiMessageBag((Int32)UiWorkStation.MSG_OBJECT_GET, ServerNO);
                sendBag.MessageData.Add(UiObjectSaveMode.Default);
                sendBag.MessageData.Add(new List<UiObjectIdentity>() { new UiObjectIdentity(nameObject.ObjectClassId, nameObject.Id) });

                m_communicator.SendMessageBag(sendBag, delegate(UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag rstMsg)
                {
                    if (rndMsg.Head.ErrorCode.IsSucceeded())
                    {
                        if (rndMsg.MessageData.Count >= 2)
                        {
                            List<UiNameObject> listObject = rndMsg.MessageData[1] as List<UiNameObject>;
                            if (listObject != null && listObject.Count > 0)
                            {
                                m_nameObject = listObject[0];
                                m_initiator = m_nameObject;
                                bGetNameObjectSucceed = true;
                            }
                            else
                            {
                                // With no object returned, the first per-object result explains
                                // why, and it replaces the OK default.
                                List<OperatingResultsStruct> listOperatingResults = rndMsg.MessageData[0] as List<OperatingResultsStruct>;
                                if (listOperatingResults.Count > 0)
                                {
                                    rtnError = listOperatingResults[0].OperationResult;
                                }
                            }
                        }
                    }
                    else
                    {
                        rtnError = rndMsg.Head.ErrorCode;
                    }
                    // Set on every reply path, success or failure, so the polling loop below ends
                    // as soon as any reply is processed.
                    bGetInfoCompleted = true;
                });

                while (!bGetInfoCompleted)
                {
                    // DoEvents keeps pending UI work processed during the wait instead of freezing
                    // the window.
                    UiApplication.DoEvents();
                    Thread.Sleep(10);
                    count++;
                    if (count > 100000)  // wait for 1000 seconds
                    {
                        break;
                    }
                }

                // Covers both a failed reply and the wait running out; the window is closed either
                // way.
                if (!bGetNameObjectSucceed)
                {
                    UiMessageBox.ShowDialog(String.Format(MultiLanguageHelper.GetMultiLanguage("BaseNameObjectWizardWindow.GetObjectInfoFail", typeof(BaseNameObjectWizardWindow))
                                                                + "{0}", Services.GetText(rtnError)), MultiLanguageHelper.GetMultiLanguage("Common.MsgBoxTitle.Tip"),
                                    null);
                    WindowState = UiWindowState.Closed;
                    this.Close();
                }
            }
            m_bGetObject = true;
        }


        /// <summary>
        /// Every page index gets the same object, so all pages edit one shared instance.
        /// </summary>
        public override Object GetWizardParameters(int index)
        {
            return m_initiator;
        }

        /// <summary>
        /// Submits m_nameObject and passes the outcome to action after the result dialog. With no
        /// communicator or no object it returns without sending, and action is not called.
        /// </summary>
        public override void Finished(Action<Boolean> action)
        {
            if (m_communicator != null)
            {
                if (m_nameObject == null)
                {
                    return;
                }

                // Localized class name, quoted at the front of every result message; a class name
                // X and the add-success text give "X" followed by that text.
                String objectClassName = Services.GetText(m_nameObject.ObjectClassId);
                if (m_isCreate)
                {
                    // The add request carries the container identity first and the object second.
                    UiMessageBag sendBag = new UiMessageBag((Int32)UiWorkStation.MSG_OBJECT_ADD, ServerNO) { MessageData = new List<Object>() { m_containerIdentity, m_nameObject } };
                    m_communicator.SendMessageBag(sendBag, delegate(UiServerTcpCommunication comm, UiMessageBag rndMsg, UiMessageBag rstMsg)
                    {
                        if (rndMsg.Head.ErrorCode.IsSucceeded())
                        {
                            // The server's copy at MessageData[1] is what listeners and the
                            // NameObjectAdded hook receive, not the local m_nameObject.
                            UiNameObject rtnObject = rndMsg.MessageData[1] as UiNameObject;
                            OnNameObjectChanged(new NameObjectChangedEventArgs(rtnObject));
                            // The hook's callback is empty, so an override's result does not
                            // affect the dialog or action.
                            NameObjectAdded(rtnObject, delegate(bool result) { });
                            UiMessageBox.ShowDialog(String.Format("\"{0}\"" + MultiLanguageHelper.GetMultiLanguage("BaseNameObjectWizardWindow.AddSucceed", typeof(BaseNameObjectWizardWindow)), objectClassName), MultiLanguageHelper.GetMultiLanguage("Common.MsgBoxTitle.Tip"), UiMessageIcons.Message, UiMessageButtons.OK,
                                        delegate(DialogResult dialogResult)
                                        {
                                            if (action != null)
                                            {
                                                action(rndMsg.Head.ErrorCode.IsSucceeded());
                                            }
                                        });
                        }
                        else
                        {
                            // {1} appends the text for the header error code after the localized
                            // failure message.
                            UiMessageBox.ShowDialog(String.Format("\"{0}\"" + MultiLanguageHelper.GetMultiLanguage("BaseNameObjectWizardWindow.AddFail", typeof(BaseNameObjectWizardWindow))
                                                                + "{1}", objectClassName, Services.GetText(rndMsg.Head.ErrorCode)), MultiLanguageHelper.GetMultiLanguage("Common.MsgBoxTitle.Tip"), UiMessageIcons.Message, UiMessageButtons.OK,
                                        delegate(DialogResult dialogResult)
                                        {
                                            if (action != null)
                                            {
                                                action(rndMsg.Head.ErrorCode.IsSucceeded());
                                            }
                                        });
                        }
                    });
                }
                else
                {
                    // Modify sends a one-element object list; the reply carries per-object results
                    // at index 0 and updated objects at index 1.
                    UiMessageBag sendBag = new UiMessageBag((Int32)UiWorkStation.MSG_OBJECT_MODIFY, ServerNO);
                    sendBag.MessageData.Add(new List<UiNameObject>() { m_nameObject });
                    m_communicator.SendMessageBag(sendBag, delegate(UiServerTcpCommunication comm, UiMessageBag rndMsgBag, UiMessageBag rstMsgBag)
                    {
                        if (rndMsgBag.MessageData.Count > 0)
                        {
                            List<OperatingResultsStruct> results = rndMsgBag.MessageData[0] as List<OperatingResultsStruct>;
                            // A failed per-object result takes priority and ends the flow with
                            // action(false). Otherwise the flow continues to the success
                            // handling below.
                            if (results.Count > 0)
                            {
                                OperatingResultsStruct result = results[0];
                                if (result.OperationResult.IsFailed())
                                {
                                    UiMessageBox.ShowDialog(String.Format("\"{0}\"" + MultiLanguageHelper.GetMultiLanguage("BaseNameObjectWizardWindow.ModifyFail", typeof(BaseNameObjectWizardWindow))
                                                               + "{1}", objectClassName, Services.GetText(result.OperationResult)), MultiLanguageHelper.GetMultiLanguage("Common.MsgBoxTitle.Tip"), UiMessageIcons.Message, UiMessageButtons.OK,
                                                        delegate(DialogResult dialogResult)
                                                        {
                                                            if (action != null)
                                                            {
                                                                action(false);
                                                            }
                                                        });
                                    return;
                                }
                            }
                            // Success handling needs both a succeeded header and at least one
                            // returned object; otherwise this callback ends without a dialog or a
                            // call to action.
                            if (rndMsgBag.Head.ErrorCode.IsSucceeded())
                            {
                                List<UiNameObject> listObject = (List<UiNameObject>)rndMsgBag.MessageData[1];
                                if (listObject != null && listObject.Count > 0)
                                {
                                    // Only the displayer-based constructor sets this, so on modify
                                    // NameObjectChanged is raised only for windows opened from a
                                    // displayer item.
                                    if (m_nameObjectModifying != null)
                                    {
                                        m_nameObjectModifying.FullName = listObject[0].FullName;
                                        OnNameObjectChanged(new NameObjectChangedEventArgs(listObject[0]));
                                    }

                                    UiMessageBox.ShowDialog(String.Format("\"{0}\"" + MultiLanguageHelper.GetMultiLanguage("BaseNameObjectWizardWindow.ModifySucceed", typeof(BaseNameObjectWizardWindow)), objectClassName), MultiLanguageHelper.GetMultiLanguage("Common.MsgBoxTitle.Tip"), UiMessageIcons.Message, UiMessageButtons.OK,
                                                    delegate(DialogResult dialogResult)
                                                    {
                                                        if (action != null)
                                                        {
                                                            action(true);
                                                        }
                                                    });
                                }
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Raised with the server's copy after a successful add, and after a successful modify from
        /// a displayer item.
        /// </summary>
        public event EventHandler<NameObjectChangedEventArgs> NameObjectChanged;
        private void OnNameObjectChanged(NameObjectChangedEventArgs e)
        {
            if (NameObjectChanged != null)
            {
                NameObjectChanged.InvokeSafty(this, e);
            }
        }


        /// <summary>
        /// Overridable step run after a successful add; the default reports success at once.
        /// </summary>
        public virtual void NameObjectAdded(UiNameObject nameObject, Action<bool> action)
        {
            if (action != null)
            {
                action(true);
            }
        }
    }

    /// <summary>
    /// Carries the object that was added or modified to NameObjectChanged handlers.
    /// </summary>
    public class NameObjectChangedEventArgs : EventArgs
    {
        public UiNameObject NameObject { get; private set; }
        public NameObjectChangedEventArgs(UiNameObject nameObject)
        {
            NameObject = nameObject;
        }
    }
}
