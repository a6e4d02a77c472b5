using System;
using System.Linq;
using System.Threading;
using System.IO.Ports;

namespace VALTARA
{
    public class COMPort
    {
        private const int DEFAULT_TIMEOUT = 3;//segundos
        private const int SIZE_BUFFER_LECTURA = 100;

        private bool isExecutingFunction = false;

        public COMPort()
        {
            TimeOut = DEFAULT_TIMEOUT;
        }

        /// <summary>
        /// Libera la instancia
        /// </summary>
        public void Dispose()
        {
            try
            {
                Close();
            }
            catch { }
        }
        /// <summary>
        /// Puerto COM sobre el que enviar y escuchar tramas
        /// </summary>
        private SerialPort Conexion { get; set; }

        /// <summary>
        /// Indica el tiempo máximo de espera de respuesta de un función al enviarla por el puerto COM.
        /// </summary>
        public int TimeOut { get; set; }

        /// <summary>
        /// Abre y configura el puerto COM
        /// </summary>
        public void Open(int portNumber, int baudRate)
        {
            try
            {
                Close();

                Conexion = new SerialPort();
                Conexion.WriteTimeout = 15000;
                Conexion.ReadTimeout = 15000;
                Conexion.DtrEnable = true;
                Conexion.RtsEnable = true;
                Conexion.PortName = Environment.OSVersion.Platform == PlatformID.Unix ? "/dev/ttyS" + (portNumber - 1) : "COM" + portNumber.ToString();
                Conexion.BaudRate = baudRate;
                Conexion.DataBits = 8;
                Conexion.StopBits = StopBits.One;
                Conexion.Parity = Parity.None;
                Conexion.Handshake = Handshake.XOnXOff;
                Conexion.ReadBufferSize = SIZE_BUFFER_LECTURA;

                if (ExistsPort(Conexion.PortName))
                {
                    try
                    {
                        Conexion.Open();
                    }
                    catch
                    {
                        Thread.Sleep(500);
                        Conexion.Open();
                    }
                }
                else
                {
                    throw new COMPortException(null,  TypeCOMPortException.OpenPort);
                }
            }
            catch (Exception ex)
            {
                if (ex is COMPortException)
                    throw ex;
                else
                    throw new COMPortException(ex, TypeCOMPortException.OpenPort);
            }
        }

        private bool ExistsPort(string portName)
        {
            if (string.IsNullOrEmpty(portName))
                return false;

            foreach (string portNameSystem in SerialPort.GetPortNames())
            {
                if (portNameSystem.ToUpper() == portName.ToUpper())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Cierra el puerto COM
        /// </summary>
        private void Close()
        {
            try
            {
                if (Conexion != null)
                {
                    Conexion.Close();
                    Conexion = null;
                }
            }
            catch (Exception ex)
            {
                throw new COMPortException(ex,  TypeCOMPortException.ClosePort);
            }
        }

        /// <summary>
        /// Escribe la trama de la función indicada por el puerto COM
        /// </summary>
        private void Write(byte[] trama)
        {
            try
            {
                if (trama != null && trama.Length > 0)
                {
                    Conexion.Write(trama, 0, trama.Length);
                }
            }
            catch (Exception ex)
            {
                throw new COMPortException(ex, TypeCOMPortException.WritePort);
            }
        }

        /// <summary>
        /// Lee por la conexión del puerto COM.
        /// </summary>
        /// <exception cref="COMPortException"/>
        private byte[] Read()
        {
            try
            {
                byte[] readedBytes = new byte[0];
                bool isTramaOk = false;
                bool isWaitingForTrama = true;
                long startTime = DateTime.Now.Ticks;

                while (Conexion.BytesToRead > 0 || isWaitingForTrama)
                {
                    if (Conexion.BytesToRead > 0)
                    {
                        AddRangeBytes(ref readedBytes, new byte[] { (byte)Conexion.ReadByte() });

                        //Si detectamos comienzo de trama, empezamos a comprobar si llega el fin de trama.
                        if (readedBytes[0] == TramaBalanza.ByteIncioTrama)
                        {
                            if (readedBytes.Length > 1 && readedBytes[readedBytes.Length - 1] == TramaBalanza.ByteFinTrama)
                            {
                                isTramaOk = true;
                                break;
                            }
                        }
                        else
                        {
                            readedBytes = readedBytes.Skip(1).ToArray();//Eliminamos el primer byte
                        }
                    }

                    isWaitingForTrama = (new TimeSpan(DateTime.Now.Ticks - startTime)).TotalSeconds < TimeOut;
                }

                return isTramaOk ? readedBytes : null;
            }
            catch (Exception ex)
            {
                throw new COMPortException(ex, TypeCOMPortException.ReadPort);
            }
        }

        /// <summary>
        /// Añade bytes a un array de bytes
        /// </summary>
        private void AddRangeBytes(ref byte[] array, byte[] bytesToAdd)
        {
            int sizeActualArray = array.Length;
            Array.Resize(ref array, array.Length + bytesToAdd.Length);

            int indexBytesToAdd = 0;
            for (int index = sizeActualArray; index < array.Length; index++)
            {
                array[index] = bytesToAdd[indexBytesToAdd];
                indexBytesToAdd++;
            }
        }

        /// <summary>
        /// Envía una función según el identificador de función indicado
        /// y espera una respuesta durante el tiempo TimeOut.
        /// </summary>
        public TipoTrama ExecuteFunction(char idFunction, char idSubfunction, string parameters)
        {
            string response = "";
            TipoTrama tipoRespuesta = ExecuteFunction(idFunction, idSubfunction, parameters, out response);
            return tipoRespuesta;
        }

        /// <summary>
        /// Envía una función según el identificador de función indicado
        /// y espera una respuesta durante el tiempo TimeOut.
        /// </summary>
        public TipoTrama ExecuteFunction(char idFunction, char idSubfunction, string parameters, out string response)
        {
            response = "";
            if (isExecutingFunction)
                return TipoTrama.COMPortExecutingFunction;            

            try
            {
                isExecutingFunction = true;
                TramaBalanza funcion = new TramaBalanza(
                    idFunction, idSubfunction, parameters);

                Write(funcion.Trama);

                byte[] respuesta = Read();
                if (respuesta != null && respuesta.Length > 0)
                {
                    TramaBalanza trama = new TramaBalanza(respuesta);
                    response = trama.GetDatos();
                    return trama.RespuestaBalanza;
                }
                else
                {
                    //Si la trama recibida está vacía o se ha producido algún error, es un Time Out
                    return TipoTrama.TimeOut;
                }
            }
            catch (Exception ex)
            {
                if (ex is COMPortException)
                    throw ex;
                else
                    throw new COMPortException(ex, TypeCOMPortException.ExecutePortFunction);
            }
            finally
            {
                isExecutingFunction = false;
            }
        }
    }
}
