/*
 * Declares a command contract with two entry points. One runs over a TCP server handler and the
 * other over a DTU serial-port client, and each takes an argument list and a callback action.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WelneTro.BaseService;
using LanraBex.GPRSDTUService.DTUCommunication;
using LanraBex.GPRSDTUService.WSCommunication;

namespace LanraBex.GPRSDTUTool.Controls
{
    public interface ICommand
    {
        void Execute(IList args, TcpServerComHandler<WSMessageHead, WSMessageBag> tempHandler, Action action);

        void SerialExec(IList args, DTUSerialPortClient serialPortClient, object paras, Action action);
    }
}
