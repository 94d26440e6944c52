/*
 * Contracts for CAN bus access: ICanInterface exposes an index, connect, initialize and disconnect
 * calls and a send queue for CANMessage values, and iListItemWrapper gives list items an index and
 * path.
 */
using System;
using System.Windows;
using Newtonsoft.Json;
using System.Windows.Threading;
using TormeLia.Scripting;
using TormeLia.Helpers;
using TormeLia.SimConnectDefinitions;

namespace TormeLia.CAN
{
    public interface ICanInterface
    {
        int Index();
        void Connect();
        void Initialize();
        void Disconnect();
        void AddToSendQueue(CANMessage msg);
    }

    internal interface iListItemWrapper
    {
        string ToString();
        int GetIndex();
        void SetIndex(int idx);
        string GetPath();
    }
}
