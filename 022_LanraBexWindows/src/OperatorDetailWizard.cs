/*
 * Wraps the operator detail page in a wizard window. When the wizard is finished, it turns what
 * the user entered into a new operator object and writes it to the line server. The constructor
 * stores the communicator and server numbers and builds the page at once. Finished then validates
 * the page, copies its text, photo bytes, fingerprint chunks and linked person onto the object,
 * and sends one write request, using the reply it gets back. DialogResult becomes OK only when the
 * server reports no error. A failed check leaves it unset, and a server error or a missing
 * communicator leads to Cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Forms;
using WelneTro.UiObject;
using LanraBex.Windows.Dialog;
using WelneTro.UiMessage;
using System.Linq;
using WelneTro.Utility.MultiLanguage;
using WelneTro.MessageCommonStruct;
using LanraBex.DeviceAPI;

namespace LanraBex.Windows
{
    /// <summary>
    /// 操作员资料新建编辑向导窗口
    /// </summary>
    public class OperatorDetailWizard : BaseWizardWindow
    {
        #region Filed

        /// <summary>
        /// 顶层server编号
        /// </summary>
        private UiServerNO m_topServerNo = UiServerNO.Empty;

        /// <summary>
        /// 线长server编号
        /// </summary>
        private UiServerNO m_serverNo = UiServerNO.Empty;

        /// <summary>
        /// 操作员信息向导界面
        /// </summary>
        private OperatorDetailWizardPage m_wizardContent;

        /// <summary>
        /// 通信对象
        /// </summary>
        private WelneTro.UiMessage.UiServerTcpCommunication m_communicator;

        /// <summary>
        /// 操作员ID
        /// </summary>
        private UiObjectIdentity m_ObjectIndentity;

        #endregion
        
        #region Construct

        public OperatorDetailWizard(WelneTro.UiMessage.UiServerTcpCommunication communication, UiServerNO serverNo, UiObjectIdentity objectIndentity)
		{
            this.m_communicator = communication;
            // The top-level server number is taken from the communicator, not from a parameter,
            // and is later used as the server of the linked person key.
            this.m_topServerNo = communication.TopLevelServerNO;
            this.m_serverNo = serverNo;
            this.m_ObjectIndentity = objectIndentity;
            this.Init();
        }

        #endregion

        #region Function

        /// <summary>
        /// 操作员资料向导界面初始化
        /// </summary>
        private void Init()
        {
            this.m_wizardContent = new OperatorDetailWizardPage(this.m_topServerNo, this.m_serverNo);
            this.m_wizardContent.Communicator = this.m_communicator;
            this.AddContentControl(m_wizardContent);
        }

        /// <summary>
        /// 验证操作员数据合法性
        /// </summary>
        /// <returns></returns>
        private bool CheckData()
        {
            // Checks run in order and stop at the first failure, so only one message is shown: an
            // empty user name, then a password shorter than six characters, then the two password
            // entries differing. The message box callbacks do nothing, and the caller simply gets
            // false.
            if (this.m_wizardContent.UserName == "")
            {
                string strMessage = WelneTro.Utility.MultiLanguage.Services.Text.GetText("OperatorDetailWizard.UserName");
                UiMessageBox.ShowDialog(strMessage, (sender) =>
                {
                    return;
                });
                return false;
            }
            if (this.m_wizardContent.Password1.Length < 6)
            {
                string strMessage = WelneTro.Utility.MultiLanguage.Services.Text.GetText("OperatorPasswordChange.PasswordLength");
                UiMessageBox.ShowDialog(strMessage, (sender) => 
                {
                    return;
                });
                return false;
            }
            if (this.m_wizardContent.Password1 != this.m_wizardContent.Password2)
            {
                string strMessage = WelneTro.Utility.MultiLanguage.Services.Text.GetText("OperatorPasswordChange.PasswordSet");
                UiMessageBox.ShowDialog(strMessage, (sender) => 
                {
                    return;
                });
                return false;
            }
            return true;
        }

        private void SaveOperatorObject()
        {
            UiOperator operatorObject;
            UiMessageBox.OKAndCanelEvenTreatment errEvenHandle = null;
            // On a failed check the method returns before any object is built or sent, so
            // DialogResult is left unset.
            if (!this.CheckData())
            {
                return;
            }
            // A fresh operator object is built on each save from the page's current values. It is
            // sent paired with the identity given to the constructor.
            operatorObject = (UiOperator)UiNameObject.CreateObject(UiClassID.OPERATOR);
            operatorObject.FullName = this.m_wizardContent.UserName;
            operatorObject.Password = this.m_wizardContent.Password1;
            //添加操作员姓名
            operatorObject.OpName = this.m_wizardContent.OperatorName;
            //添加部门信息
            operatorObject.Department = this.m_wizardContent.Department;
            //更改操作员身份证号
            operatorObject.IdNumber = this.m_wizardContent.CardID;
            //更改操作员电话号
            operatorObject.PhoneNumber = this.m_wizardContent.Telphone;
            //更改操作员地址
            operatorObject.Address = this.m_wizardContent.Address;
            //更改操作员备注
            operatorObject.Description = this.m_wizardContent.Remark;

            //添加照片
            if (this.m_wizardContent.PhotoSource != null)
            {
                StreamReader sr = null;
                // Photo bytes come from the image's file when it has an existing local path, as
                // the page's default photo and a browsed image do. Otherwise they come from a copy
                // of an in-memory stream. Any other image source leaves the photo unset.
                if (this.m_wizardContent.PhotoSource.UriSource != null && File.Exists(this.m_wizardContent.PhotoSource.UriSource.LocalPath))
                {
                    sr = new StreamReader(this.m_wizardContent.PhotoSource.UriSource.LocalPath);
                }
                else if (this.m_wizardContent.PhotoSource.StreamSource != null && this.m_wizardContent.PhotoSource.StreamSource is MemoryStream)
                {
                    MemoryStream ms = this.m_wizardContent.PhotoSource.StreamSource as MemoryStream;
                    byte[] mbyte = ms.ToArray();
                    sr = new StreamReader(new MemoryStream(mbyte));
                }

                if (sr != null)
                {
                    byte[] bytearr = new byte[sr.BaseStream.Length];
                    if (sr.BaseStream.CanSeek)
                    {
                        // The array is sized to the whole stream, so the read starts from the
                        // beginning whenever the stream allows seeking.
                        sr.BaseStream.Seek(0, SeekOrigin.Begin);
                    }
                    sr.BaseStream.Read(bytearr, 0, bytearr.Length);
                    // The photo goes into image slot 0, while fingerprint chunks use slots from
                    // 100000 upward.
                    operatorObject.SetPhotoImage(0, DateTime.Now, bytearr);
                }
            }

            //指纹数量
            int fingerCount = this.m_wizardContent.FingerNumber;
            // Fingerprints are stored only when the page reports a positive count. The helper also
            // returns early when FingerData is null, as it is after the page's clear action.
            if (fingerCount > 0)
            {
                this.AddOperatorFingerData(fingerCount, operatorObject);
            }

            //添加操作员关联人员
            var stPerson = new System.Collections.Generic.HashSet<UiMJobjectKey>();
            // A person key is added only when there is a communicator and a linked identity.
            // Persons is still assigned either way, as an empty set when nothing is linked.
            if (this.m_communicator != null && this.m_wizardContent.RelatePersonnelIdentity != UiObjectIdentity.Empty)
            {
                stPerson.Add(new UiMJobjectKey()
                {
                    ClassID = (int)this.m_wizardContent.RelatePersonnelIdentity.ClassId,
                    ID = this.m_wizardContent.RelatePersonnelIdentity.Id,
                    ServerNO = this.m_communicator.TopLevelServerNO.Value
                });
            }
            operatorObject.Persons = stPerson;

            if (this.m_communicator != null)
            {
                // The request carries two items in a fixed order, the object identity and then the
                // operator object. It is addressed to the line server number, not the top-level
                // one.
                WelneTro.UiMessage.UiMessageBag message = new WelneTro.UiMessage.UiMessageBag(UiMessageID.WRITE_SERVER_OBJECT_REQ, this.m_serverNo);
                message.MessageData = new List<object>();
                message.MessageData.Add(this.m_ObjectIndentity);
                message.MessageData.Add(operatorObject);
                UiMessageBag resMessage = this.m_communicator.SendMessageBagWait(message);
                if (resMessage.Head.ErrorCode != ResponseError.NO_ERROR)
                {
                    string strRtnMessage = WelneTro.Utility.MultiLanguage.Services.Text.GetText(resMessage.Head.ErrorCode);

                    // The handler is always null at this point, so it is created here. It sets
                    // Cancel when the message box reports its result.
                    if (errEvenHandle == null)
                    {
                        errEvenHandle = ((result) =>
                        {
                            this.DialogResult = DialogResult.Cancel;
                        });
                    }
                    UiMessageBox.ShowDialog(strRtnMessage, errEvenHandle);
                    return;
                }
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                // With no communicator nothing can be sent, so the wizard ends as cancelled.
                this.DialogResult = DialogResult.Cancel;
            }
        }

        private void AddOperatorFingerData(int fingerCount, UiOperator operatorObject)
        {
            var fingerprintData = this.m_wizardContent.FingerData;
            if (fingerprintData == null)
            {
                return;
            }
            // The fingerCount slots from 100000 are shared out among the fingers in order, so
            // each finger's chunks get slots of their own.
            int slot = 100000;
            int fingersLeft = fingerprintData.Count;
            foreach (var fPair in fingerprintData)
            {
                int index = fPair.Key;
                byte[] data = fPair.Value;
                List<List<byte>> fingerprintList = new List<List<byte>>();
                // fingersLeft counts down as each finger is handled, so the remaining slots are
                // split among the remaining fingers. With a count of 5 and two fingers, the first
                // gets (5 - 0) / 2 = 2 chunks and the second (5 - 2) / 1 = 3, filling slots 100000
                // to 100004. Math.Max gives every finger at least one chunk. With a count of 1 and
                // two fingers, both still get one chunk each.
                int chunkCount = Math.Max(1, (fingerCount - (slot - 100000)) / fingersLeft--);

                // Each finger's data is split into chunkCount equal chunks, and any leftover
                // bytes go onto the last chunk. For example, 10 bytes with chunkCount 3 gives
                // chunks of 3, 3 and 4.
                int length = data.Length / chunkCount;
                //找出余数
                int remainder = 0;
                if (length * chunkCount != data.Length)
                {
                    remainder = data.Length - length * chunkCount;
                }
                // Stepping by length over all bytes but the remainder yields exactly chunkCount
                // ranges, each copied into its own list.
                for (int i = 0; i != data.Length - remainder; i += length)
                {
                    fingerprintList.Add(data.ToList<byte>().GetRange(i, length));
                }
                if (remainder != 0)
                {
                    List<byte> tmpList = null;
                    for (int i = length * chunkCount; i < data.Length; i++)
                    {
                        tmpList = fingerprintList[fingerprintList.Count - 1];
                        tmpList.Add(data.ToList<byte>()[i]);
                    }
                    fingerprintList[fingerprintList.Count - 1] = tmpList;
                }
                foreach (List<byte> fd in fingerprintList)
                {
                    // Every chunk is prefixed with the four bytes BitConverter gives for the
                    // finger's index, in the machine's byte order, so each chunk carries its
                    // finger's index.
                    fd.InsertRange(0, BitConverter.GetBytes(index));
                }

                for (int i = 0; i != chunkCount; i++)
                {
                    // Chunks go to the next free slots, after the previous finger's chunks.
                    operatorObject.SetPhotoImage(slot++, DateTime.Now, fingerprintList[i].ToArray());
                }
            }
        }

        #endregion

        #region IWizardWindow 成员

        public override void Finished(Action<bool> action)
        {
            // Saving happens entirely inside this call, covering validation, building the object
            // and the server write. The outcome is reported through DialogResult.
            this.SaveOperatorObject();
        }

        #endregion
    }
}
