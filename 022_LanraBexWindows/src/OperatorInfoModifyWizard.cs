/*
 * Shows a wizard that edits an operator already stored on a server. The constructor fetches the
 * operator with a blocking Get_Object request, builds an OperatorDetailWizardPage, and copies the
 * operator's fields into the page: the photo from image slot 0, the fingerprint chunks from slots
 * starting at 100000, and the first linked person. When the wizard finishes, SaveOperatorObject
 * checks the page and writes its values back into the same UiOperator. It also splits each
 * fingerprint template again into chunks prefixed with the finger id, spreads them over the image
 * slots, and sends the object with an asynchronous Set_Objects_Info request. Failures are reported
 * through UiMessageBox dialogs.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using WelneTro.MessageCommonStruct;
using WelneTro.Tree;
using WelneTro.UiMessage;
using WelneTro.UiObject;
using WelneTro.Utility.MultiLanguage;
using LanraBex.Windows;
using SyvoRo.Data;

namespace LanraBex.Windows
{
    /// <summary>
    /// 修改用户向导
    /// </summary>
    public class OperatorInfoModifyWizard : BaseWizardWindow
    {
        //发送给服务器信息消息请求时，需要注意要发给哪一个服务器
        UiServerNO m_topServerNo;
        /// <summary>
        /// Server that the Get_Object and Set_Objects_Info requests for this operator are sent to.
        /// </summary>
        UiServerNO m_serverNo;
        /// <summary>
        /// Operator loaded by GetOperatorObject; it stays null when loading failed, and then
        /// InitUIFromObject and SaveOperatorObject return without doing anything.
        /// </summary>
        UiOperator m_operator;
        UiServerTcpCommunication m_communicator;
        /// <summary>
        /// Page that holds the editable fields; it is created in Init.
        /// </summary>
        OperatorDetailWizardPage m_wizardContent;

        public OperatorInfoModifyWizard(UiServerTcpCommunication communication,UiServerNO serverNo, UiObjectIdentity objectIndentity)
        {
            m_communicator = communication;
            // communication must not be null, because its TopLevelServerNO is read here without a
            // check.
            m_topServerNo = communication.TopLevelServerNO;
            m_serverNo = serverNo;
            // The order matters: InitUIFromObject needs both m_operator from this call and the
            // page with its empty FingerData dictionary from Init.
            GetOperatorObject(objectIndentity);
            Init();
            InitUIFromObject();
        }

        /// <summary>
        /// 向导内容
        /// </summary>
        private void Init()
        {
            m_wizardContent = new OperatorDetailWizardPage(m_topServerNo, m_serverNo);
            m_wizardContent.Communicator = m_communicator;
            // The user name field is disabled in this wizard, although SaveOperatorObject still
            // copies UserName back to FullName.
            m_wizardContent.UserNameTextEnable = false;
            AddContentControl(m_wizardContent);
            // InitUIFromObject merges the loaded fingerprint chunks into this dictionary, so it
            // must exist before that call.
            m_wizardContent.FingerData = new Dictionary<int, byte[]>();
        }

        /// <summary>
        /// 获取用户的详细信息
        /// </summary>
        /// <param name="objectIndentity"></param>
        private void GetOperatorObject(UiObjectIdentity objectIndentity)
        {
            if (m_communicator != null)
            {
                // The request carries save mode All and a list with one identity; the reply holds
                // results in MessageData[0] and objects in MessageData[1].
                UiMessageBag depMsg = new UiMessageBag(UiMessageId.ID_UM_Get_Object, m_serverNo, MsgProperty.None);
                depMsg.MessageData = new List<Object>();
                depMsg.MessageData.Add(UiObjectSaveMode.All);
                List<UiObjectIdentity> ObjectIndentitys = new List<UiObjectIdentity>();
                ObjectIndentitys.Add(objectIndentity);
                depMsg.MessageData.Add(ObjectIndentitys);

                // Blocks until the server replies, so the constructor waits on the network.
                UiMessageBag m = m_communicator.SendMessageBagWait(depMsg);
                if (m.Head.ErrorCode == ResponseError.None)
                {
                    // A non-empty result list in MessageData[0] counts as a failure for this
                    // object; an empty list falls through to reading the object list.
                    if ((m.MessageData[0] as List<OperatingResultsStruct>) != null)
                    {
                        List<OperatingResultsStruct> operatingResultsStructList = m.MessageData[0] as List<OperatingResultsStruct>;
                        if (operatingResultsStructList != null && operatingResultsStructList.Count > 0)
                        {
                            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
                            // BeginInvoke queues the dialog on the UI dispatcher instead of
                            // showing it inside the constructor; once the user closes it, the
                            // wizard is cancelled.
                            dispatcher.BeginInvoke(new Action(() =>
                            {
                                UiMessageBox.ShowDialog(
                                    string.Format("{0} {1}", MultiLanguageHelper.GetMultiLanguage("OperatorInfoModifyWizard.GetOperatorFailed", this),
                                    Services.GetText(operatingResultsStructList[0].OperationResult)),
                                    finishedEvent =>
                                    {
                                        DialogResult = LanraBex.Windows.DialogResult.Cancel;
                                    });

                            }));
                            // Returning here leaves m_operator null, so the page stays empty.
                            return;
                        }
                    }
                    List<UiNameObject> objectList = m.MessageData[1] as List<UiNameObject>;
                    if (objectList.Count > 0)
                    {
                        // Only the first returned object is used; if it is not a UiOperator, the
                        // 'as' cast leaves m_operator null.
                        m_operator = objectList[0] as UiOperator;
                    }
                }
                else
                {
                    // An error code in the reply head is shown the same way and also cancels the
                    // wizard.
                    System.Windows.Threading.Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
                    dispatcher.BeginInvoke(new Action(() =>
                    {
                        UiMessageBox.ShowDialog(
                            string.Format("{0} {1}", MultiLanguageHelper.GetMultiLanguage("OperatorInfoModifyWizard.GetOperatorFailed", this),
                            Services.Text.GetText(m.Head.ErrorCode)),
                            finishedEvent =>
                            {
                                DialogResult = LanraBex.Windows.DialogResult.Cancel;
                            });
                    }));
                }
            }
        }

        /// <summary>
        /// 把用户的属性显示到向导上
        /// </summary>
        private void InitUIFromObject()
        {
            if (m_operator == null)
            {
                return;
            }
            m_wizardContent.UserName = m_operator.FullName;
            // The password is hidden; SaveOperatorObject writes no password back.
            m_wizardContent.SetPasswordVisibility(false);
            m_wizardContent.OperatorName = m_operator.OpName;
            m_wizardContent.Department = m_operator.Department;
            m_wizardContent.CardID = m_operator.IdNumber;
            m_wizardContent.Telphone = m_operator.PhoneNumber;
            m_wizardContent.Address = m_operator.Address;
            m_wizardContent.Remark = m_operator.Description;

            Dictionary<int, UiNameObject.ImageInfo> images = m_operator.GetAllImageInfo();
            UiNameObject.ImageInfo image;
            // Image key 0 holds the operator's photo as encoded image bytes.
            if (images.TryGetValue(0, out image))
            {
                byte[] bitmap = image.Bitmap;

                // The MemoryStream stays as the BitmapImage's StreamSource, and SaveOperatorObject
                // copies it out with ToArray when the photo was not replaced by a file.
                MemoryStream memoryStream = new MemoryStream(bitmap);
                memoryStream.Seek(0, SeekOrigin.Begin);
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memoryStream;
                bitmapImage.EndInit();

                m_wizardContent.PhotoSource = bitmapImage;

            }
            UiNameObject.ImageInfo value;
            int ImageCount = 0;
            // Fingerprints are read from the five slots 100000 to 100004. Each slot holds a 4-byte
            // finger id, written with BitConverter in machine byte order, followed by one chunk of
            // that finger's template.
            for (int i = 100000; i <= 100004; i++)
            {
                if (m_operator.GetAllImageInfo().TryGetValue(i, out value))
                {
                    byte[] bitmap = value.Bitmap;
                    int idOfFinger = BitConverter.ToInt32(bitmap, 0);
                    List<byte> data = bitmap.ToList();
                    data.RemoveRange(0, 4);
                    // Chunks with the same id are joined in slot order, which rebuilds the
                    // template that the save split up. For example, slots 100000 and 100001 both
                    // with id 3 and 200 data bytes each give a FingerData[3] of 400 bytes and an
                    // ImageCount of 2.
                    if (!m_wizardContent.FingerData.ContainsKey(idOfFinger))
                    {
                        m_wizardContent.FingerData.Add(idOfFinger, data.ToArray());
                    }
                    else
                    {
                        List<byte> abc = m_wizardContent.FingerData[idOfFinger].ToList();
                        abc.AddRange(data);
                        m_wizardContent.FingerData[idOfFinger] = abc.ToArray();
                    }
                    ImageCount++;
                }
            }

            // FingerNumber counts occupied slots, not distinct fingers. On save, those slots are
            // shared out again among the templates.
            m_wizardContent.FingerNumber = ImageCount;
            m_wizardContent.AddFingerprintImage(ImageCount);

            HashSet<UiMJobjectKey> keys = m_operator.Persons;
            if (keys.Count > 0)
            {
                // Only the first key the HashSet enumerates is shown, and only when it belongs to
                // the top-level server; otherwise the page's related-person values are not set
                // here.
                UiMJobjectKey key = keys.ElementAt(0);
                if (m_communicator != null)
                {
                    if (key.ServerNO == m_communicator.TopLevelServerNO.Value)
                    {
                        UiObjectIdentity identity = new UiObjectIdentity((UiClassID)key.ClassID, key.ID);
                        m_wizardContent.RelatePersonnelIdentity = identity;
                        // The tree lookup only supplies the display path; if the node is not in
                        // the tree, the identity is still kept but RelatePersonnel is not filled.
                        UiTreeDataNode node = ServerManager.GlobalServerManager.TreeData.GetNode(m_communicator.TopLevelServerNodeID, identity.ClassId, identity.Id);
                        if (node != null)
                        {
                            m_wizardContent.RelatePersonnel = node.FullPath;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 检查数据的正确性
        /// </summary>
        bool CheckData()
        {
            // Only the exact empty string is rejected here; whitespace passes. On rejection the
            // dialog shows the text for the user name key and the save is abandoned.
            if (m_wizardContent.UserName == "")
            {
                string msg = Services.Text.GetText("OperatorDetailWizard.UserName");
                UiMessageBox.ShowDialog(
                    msg,
                     null);
                return false;
            }
            return true;
        }


        /// <summary>
        /// 保存操作员信息
        /// </summary>
        private void SaveOperatorObject()
        {
            // Returns without changing or sending anything when the operator failed to load or
            // CheckData fails.
            if (m_operator == null || !CheckData())
            {
                return;
            }
            m_operator.FullName = m_wizardContent.UserName;
            m_operator.OpName = m_wizardContent.OperatorName;
            m_operator.Department = m_wizardContent.Department;
            m_operator.IdNumber = m_wizardContent.CardID;
            m_operator.PhoneNumber = m_wizardContent.Telphone;
            m_operator.Address = m_wizardContent.Address;
            m_operator.Description = m_wizardContent.Remark;
            // Clears one slot per value of FingerPrinterIndex, starting at 100000, which removes
            // the old chunks in those slots before new ones are written below.
            for (int i = 0; i < Enum.GetValues(typeof(FingerPrinterIndex)).Length; i++)
            {
                m_operator.ClearPhotoImage(100000 + i);
            }
            //添加图片信息
            if (m_wizardContent.PhotoSource != null)
            {
                StreamReader fs = null;
                // A photo picked from a file is read from its local path, while a photo loaded in
                // InitUIFromObject still has its MemoryStream source and is copied. A null
                // PhotoSource leaves the existing slot 0 image as it was.
                if (m_wizardContent.PhotoSource.UriSource != null && File.Exists(m_wizardContent.PhotoSource.UriSource.LocalPath))
                {
                    fs = new StreamReader(m_wizardContent.PhotoSource.UriSource.LocalPath);
                }
                else if (m_wizardContent.PhotoSource.StreamSource != null && m_wizardContent.PhotoSource.StreamSource is MemoryStream)
                {
                    MemoryStream memoryStream = m_wizardContent.PhotoSource.StreamSource as MemoryStream;
                    byte[] bytes = memoryStream.ToArray();

                    // The bytes are wrapped in a new MemoryStream, so reading them does not move
                    // the position of the stream the BitmapImage holds.
                    fs = new StreamReader(new MemoryStream(bytes));

                }
                if (fs != null)
                {
                    // The StreamReader is used only for its BaseStream; the raw bytes are read
                    // whole and not decoded as text.
                    byte[] photoByte = new byte[fs.BaseStream.Length];
                    if (fs.BaseStream.CanSeek)
                    {
                        fs.BaseStream.Seek(0, SeekOrigin.Begin);
                    }
                    fs.BaseStream.Read(photoByte, 0, photoByte.Length);
                    m_operator.SetPhotoImage(0, DateTime.Now, photoByte);

                }
            }

            //关联人员
            HashSet<UiMJobjectKey> keys = new HashSet<UiMJobjectKey>();
            // Persons is replaced, not merged. With no related identity the set is empty and any
            // earlier link is removed; otherwise it holds one key on the top-level server.
            if (m_communicator != null && m_wizardContent.RelatePersonnelIdentity != UiObjectIdentity.Empty)
            {
                keys.Add(new UiMJobjectKey { ClassID = (int)m_wizardContent.RelatePersonnelIdentity.ClassId, ID = m_wizardContent.RelatePersonnelIdentity.Id, ServerNO = m_communicator.TopLevelServerNO.Value });
            }
            m_operator.Persons = keys;

            //指纹
            int fingerCount = m_wizardContent.FingerNumber;
            // FingerNumber is the number of slots to fill. When it is 0, AddOperatorFingerData is
            // skipped, but the loop below still stores each template, in a single slot, because
            // chunkCount is at least 1.
            if (fingerCount > 0)
            {
                AddOperatorFingerData(fingerCount, m_operator);
            }

            // Runs the same split as AddOperatorFingerData and writes to the same slots from
            // 100000; a null template is skipped without taking a slot or lowering fingersLeft.
            if (m_wizardContent.FingerData != null)
            {
                // The fingerCount slots from 100000 are shared out among the fingers in order,
                // so each finger's chunks get slots of their own.
                int slot = 100000;
                int fingersLeft = m_wizardContent.FingerData.Count;
                foreach (var finger in m_wizardContent.FingerData)
                {
                    int idOfFinger = finger.Key;
                    byte[] fingerprintData = finger.Value;

                    if (fingerprintData != null)
                    {
                        List<List<byte>> lists = new List<List<byte>>();
                        // Each finger's share is the remaining slots divided by the fingers still
                        // to place, with a minimum of 1. With FingerNumber 5 and two fingers, the
                        // first gets 5 / 2 = 2 slots (100000 and 100001) and the second gets (5 -
                        // 2) / 1 = 3 slots (100002 to 100004). fingersLeft is at least 1 at the
                        // division, since the loop only runs over dictionary entries.
                        int chunkCount = Math.Max(1, (fingerCount - (slot - 100000)) / fingersLeft--);
                        // Each template is cut into chunkCount chunks of Length / chunkCount
                        // bytes, with the leftover bytes added to the last chunk. For example, 10
                        // bytes with chunkCount 3 gives chunks of 3, 3 and 4 bytes.
                        int len = fingerprintData.Length / chunkCount;
                        int remain = 0;
                        if (len * chunkCount != fingerprintData.Length)
                        {
                            remain = fingerprintData.Length - len * (chunkCount);
                        }
                        int index = 0;
                        // Cuts exactly chunkCount chunks of len bytes each; this needs the
                        // template to hold at least chunkCount bytes, so that len is positive.
                        while (index != fingerprintData.Length - remain)
                        {
                            lists.Add(fingerprintData.ToList().GetRange(index, len));
                            index = index + len;
                        }
                        if (remain != 0)
                        {
                            List<byte> abc = null;
                            // Leftover bytes past len * chunkCount are appended to the last chunk.
                            for (int i = len * chunkCount; i < fingerprintData.Length; i++)
                            {
                                abc = lists[lists.Count - 1];
                                abc.Add(fingerprintData.ToList()[i]);
                            }
                            lists[lists.Count - 1] = abc;
                        }
                        foreach (List<byte> li in lists)
                        {
                            // Each chunk gets the 4-byte finger id in front, which is the layout
                            // InitUIFromObject strips off when loading.
                            li.InsertRange(0, (BitConverter.GetBytes((int)idOfFinger)));
                        }
                        for (int i = 0; i != chunkCount; i++)
                        {
                            // Chunks go to the next free slots, after the previous finger's
                            // chunks.
                            m_operator.SetPhotoImage(slot++, DateTime.Now, lists[i].ToArray());
                        }
                    }
                }
            }

            // 保存修改过后的操作员信息
            if (m_communicator != null)
            {
                // Sends the whole modified operator to m_serverNo without waiting; the callback
                // runs when the reply arrives.
                UiMessageBag SetRnd = new UiMessageBag(UiMessageId.ID_UM_Set_Objects_Info, m_serverNo);
                SetRnd.MessageData = new List<object>();
                List<UiNameObject> abc = new List<UiNameObject>();
                abc.Add(m_operator);
                SetRnd.MessageData.Add(abc);
                m_communicator.SendMessageBag(SetRnd, new SendBagCallback(
                    (comm, rndMsg, rstMsg) =>
                    {
                        // The first item of the reply is taken as the result list, and its first
                        // result decides whether the save failed.
                        if (rndMsg.MessageData.Count > 0)
                        {
                            List<OperatingResultsStruct> operatingResultsStructList = rndMsg.MessageData[0] as List<OperatingResultsStruct>;
                            // DialogResult becomes OK only when the result list is empty; a
                            // non-empty list whose first result did not fail leaves the dialog
                            // result as it was.
                            if (operatingResultsStructList.Count > 0)
                            {
                                OperatingResultsStruct operatingResultsStruct = operatingResultsStructList[0];
                                // A failed result shows its text and keeps the wizard open.
                                if (operatingResultsStruct.OperationResult.IsFailed())
                                {
                                    UiMessageBox.ShowDialog(
                                        Services.Text.GetText(operatingResultsStruct.OperationResult),
                                        null);
                                    return;
                                }
                            }
                            else
                            {
                                // 修改成功，向导结束
                                DialogResult = LanraBex.Windows.DialogResult.OK;
                            }
                        }
                        else
                        {
                            // A reply with no data is reported through its head error code.
                            UiMessageBox.ShowDialog(
                                Services.Text.GetText(rndMsg.Head.ErrorCode),
                                null);
                        }
                    }));
            }
        }

        /// <summary>
        /// This shares the fingerCount slots from 100000 up among the templates in FingerData,
        /// splits each template into its share of chunks, prefixes each chunk with its finger id,
        /// and stores them in the next free slots.
        /// </summary>
        private void AddOperatorFingerData(int fingerCount, UiOperator operatorObject)
        {
            // Reads the page's FingerData directly; fingerCount comes from the page's FingerNumber
            // and is positive here, because SaveOperatorObject calls this only in that case.
            Dictionary<int, byte[]> fingerPrinter = m_wizardContent.FingerData;
            int slot = 100000;
            int fingersLeft = fingerPrinter.Count;
            foreach (var finger in fingerPrinter)
            {
                int idOfFinger = finger.Key;
                byte[] fingerprintData = finger.Value;

                List<List<byte>> lists = new List<List<byte>>();
                // When the slots do not divide evenly, fingers later in the dictionary's order get
                // the larger share: 7 slots for three fingers gives 2, 2 and 3. Every finger gets
                // at least one slot, so with 2 slots and three fingers, 3 slots are written, more
                // than fingerCount.
                int chunkCount = Math.Max(1, (fingerCount - (slot - 100000)) / fingersLeft--);
                int len = fingerprintData.Length / chunkCount;
                int remain = 0;
                if (len * chunkCount != fingerprintData.Length)
                {
                    remain = fingerprintData.Length - len * (chunkCount);
                }
                int index = 0;
                while (index != fingerprintData.Length - remain)
                {
                    lists.Add(fingerprintData.ToList().GetRange(index, len));
                    index = index + len;
                }
                if (remain != 0)
                {
                    List<byte> abc = null;
                    for (int i = len * chunkCount; i < fingerprintData.Length; i++)
                    {
                        abc = lists[lists.Count - 1];
                        abc.Add(fingerprintData.ToList()[i]);
                    }
                    lists[lists.Count - 1] = abc;
                }
                foreach (List<byte> li in lists)
                {
                    li.InsertRange(0, (BitConverter.GetBytes((int)idOfFinger)));
                }
                for (int i = 0; i != chunkCount; i++)
                {
                    operatorObject.SetPhotoImage(slot++, DateTime.Now, lists[i].ToArray());
                }
            }

        }
        /// <summary>
        /// 完成，关闭向导
        /// </summary>
        public override void Finished(Action<bool> action)
        {

            // SaveOperatorObject only starts the send. The action is called with true at once,
            // even if CheckData rejected the input or the operator never loaded, and before the
            // server's reply sets DialogResult.
            SaveOperatorObject();
            if (action != null)
            {
                action(true);
            }

        }
    }
}
