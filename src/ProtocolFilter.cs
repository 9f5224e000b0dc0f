/*
 * Keeps a static list of distinct filter statements, each an opcode with a source and destination
 * address and port. ApplyFilter builds a statement and adds it only when no equal one is already
 * stored, and reports AddedStatement or RejectedStatement. Clear empties the list. Equality
 * depends on MessageFilter.Node.IsPortRequired, so whether two statements count as duplicates can
 * change with that setting.
 */
using System;
using System.Collections;

namespace VisualEther
{
    public class ProtocolFilter
    {
        private static ArrayList m_ProtocolFilters = new ArrayList();
        public static StatementStatus ApplyFilter(string opcode, string source_ipAddress, string source_portNumber, string destination_ipAddress, string destination_portNumber)
        {
            StatementStatus status;
            Endpoint source = new Endpoint()
            {
                IPAddress = source_ipAddress, PortNumber = source_portNumber
            };
            Endpoint destination = new Endpoint()
            {
                IPAddress = destination_ipAddress, PortNumber = destination_portNumber
            };
            FdlStatement pf = new FdlStatement()
            {
                Opcode = opcode, Source = source, Destination = destination
            };
            // ArrayList.Contains scans every stored statement in turn and compares with Equals.
            if (!(m_ProtocolFilters.Contains(pf)))
            {
                // Statements are kept in the order they were accepted, and only Clear removes
                // them.
                m_ProtocolFilters.Add(pf);
                status = StatementStatus.AddedStatement;
            }
            else
            {
                status = StatementStatus.RejectedStatement;
            }
            return status;
        }
        /// <summary>
        /// A value type, so the Source and Destination properties return copies.
        /// </summary>
        private struct Endpoint
        {
            public string IPAddress;
            public string PortNumber;

            public Endpoint(string ipAddress, string portNumber)
            {
                this.IPAddress = ipAddress;
                this.PortNumber = portNumber;
            }
        }
        private class FdlStatement : IComparable
        {
            public string m_opcode;
            public Endpoint m_source;
            public Endpoint m_destination;

            public string Opcode
            {
                get { return m_opcode; }
                set { m_opcode = value; }
            }
            public Endpoint Source
            {
                get { return m_source; }
                set { m_source = value; }
            }
            public Endpoint Destination
            {
                get { return m_destination; }
                set { m_destination = value; }
            }

            public override bool Equals(Object obj)
            {
                //Check for null and compare run-time types.
                if (obj is FdlStatement)
                {
                    FdlStatement pf = (FdlStatement)obj;
                    if ((m_opcode == pf.m_opcode) &&
                         (m_source.IPAddress == pf.m_source.IPAddress) && ((MessageFilter.Node.IsPortRequired && m_source.PortNumber == pf.m_source.PortNumber) || !MessageFilter.Node.IsPortRequired) && 
                         (m_destination.IPAddress == pf.m_destination.IPAddress) && ((MessageFilter.Node.IsPortRequired && m_destination.PortNumber == pf.m_destination.PortNumber) || !MessageFilter.Node.IsPortRequired))
                        return true;
                    return false;
                }
                else
                    return false;
            }
            public virtual int CompareTo(Object obj)
            {
                //Check for null and compare runtime types.
                if (obj is FdlStatement)
                {
                    FdlStatement pf = (FdlStatement)obj;
                    // Unlike Equals, this always compares ports, and it returns 0 only for a full
                    // match and 1 otherwise.
                    if ((m_opcode == pf.m_opcode) &&
                         (m_source.IPAddress == pf.m_source.IPAddress) &&
                         (m_source.PortNumber == pf.m_source.PortNumber) &&
                         (m_destination.IPAddress == pf.m_destination.IPAddress) &&
                         (m_destination.PortNumber == pf.m_destination.PortNumber))
                        return 0;
                    else
                        return 1;
                }
                else
                    return 1;
            }
        }
        public static void Clear()
        {
            m_ProtocolFilters.Clear();
        }
    }
}
