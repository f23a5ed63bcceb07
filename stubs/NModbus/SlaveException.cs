// Stand-in for NModbus.SlaveException (the NModbus package is not served here): a Modbus
// exception response from the device, carrying the function and the exception code it sent.
using System;

namespace NModbus
{
    public class SlaveException : Exception
    {
        public SlaveException(byte slaveAddress, byte functionCode, byte slaveExceptionCode)
            : base($"Function Code: {functionCode & 0x7F}. Exception Code: {slaveExceptionCode}.")
        {
            SlaveAddress = slaveAddress;
            FunctionCode = functionCode;
            SlaveExceptionCode = slaveExceptionCode;
        }

        public byte SlaveAddress { get; }

        public byte FunctionCode { get; }

        public byte SlaveExceptionCode { get; }
    }
}
