/*
 * Finds free local ports by reading the system's active TCP and UDP listeners and TCP connections
 * through IPGlobalProperties. PortIsAvailable and PortIsListening each take a fresh snapshot and
 * compare the port against it, and every query replaces the shared static allPorts.
 */
using System.Collections.Generic;
using System.Collections;
using System.Net.NetworkInformation;
using System.Net;

namespace Com.Zenvelin.NamedPipe
{
    class AvailablePort
    {
        static IList allPorts;

        static AvailablePort()
        {
            allPorts = new ArrayList();
            allPorts = new ArrayList();
        }

        /// <summary>
        /// 获取没有被用掉的端口
        /// </summary>
        public static int GetFirstAvailablePort(int bgnPort=21392,int maxPort=65535)
        {
            // The scan runs from bgnPort to maxPort - 1, taking a new system snapshot for each
            // candidate; with the defaults it returns the first free port from 21392 up, or -1
            // when none is free below 65535.
            for (int i = bgnPort; i < maxPort; i++)
	        {
                if (PortIsAvailable(i))
                {
                    return i;
                }
	        }
            return -1;
        }

        public static IList PortIsListen()
        {
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            // Ports are stored as boxed ints, and a port with both a TCP and a UDP listener
            // appears twice.
            allPorts = new ArrayList();

            IPEndPoint[] ipsTCP = ipGlobalProperties.GetActiveTcpListeners();
            IPEndPoint[] ipsUDP = ipGlobalProperties.GetActiveUdpListeners();

            foreach (IPEndPoint point in ipsTCP)
            {
                allPorts.Add(point.Port);
            }
            foreach (IPEndPoint point in ipsUDP)
            {
                allPorts.Add(point.Port);
            }
            return allPorts;
        }

        /// <summary>
        /// 获取系统上正在使用的端口
        /// </summary>
        public static IList PortIsUsed()
        {
            // Local ports of open TCP connections are added to the listener list, so a port with
            // an outgoing connection but no listener still counts as used.
            allPorts = PortIsListen();

            TcpConnectionInformation[] tcpConnInfoArray = IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections();
            foreach (TcpConnectionInformation tcpi in tcpConnInfoArray)
            {
                allPorts.Add(tcpi.LocalEndPoint.Port);
            }
            return allPorts;
        }

        /// <summary>
        /// 查找该端口是否可用
        /// </summary>
        public static bool PortIsAvailable(int port)
        {
            bool isAvailable = true;
            var alluserdPorts = PortIsUsed();
            // Linear search; any match marks the port as taken.
            foreach (var userdPort in alluserdPorts)
            {
                if ((int)userdPort == port)
                {
                    isAvailable = false;
                    break;
                }
            }
            return isAvailable;
        }

        /// <summary>
        /// 查找该端口在系统上是否在侦听
        /// </summary>
        public static bool PortIsListening(int port)
        {
            bool isAvailable = false;
            var alluserdPorts = PortIsListen();
            foreach (var userdPort in alluserdPorts)
            {
                if ((int)userdPort == port)
                {
                    isAvailable = true;
                    break;
                }
            }
            return isAvailable;
        }
    }
}
