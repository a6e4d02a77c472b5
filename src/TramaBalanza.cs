/*
 * Builds and parses the scale's serial frames, laid out as STX, function char, subfunction char,
 * data bytes, four CRC digit bytes and ETX, so a built frame is eight bytes longer than its data.
 * The char-based constructor normalizes the data text, computes the CRC with CalcularCRC and
 * assembles Trama; the byte-array constructor keeps the received array and classifies it through
 * IsCRCValido. Both set RespuestaBalanza from a one-byte data field. COMPort sends a built frame,
 * reads until ETX, then reads GetDatos and RespuestaBalanza from the parsed one.
 */
using System;
using System.Linq;
using System.Text;

namespace VALTARA
{
    public class TramaBalanza
    {
        /// <summary>
        /// STX and ETX delimit each frame; BS, NAK and SYN are the one-byte replies mapped to
        /// FunctionNotAccepted, Error and Busy, while ACK has no case of its own and falls to
        /// default as Ok.
        /// </summary>
        const char STX = (char)0x02;
        const char ETX = (char)0x03;
        const char ACK = (char)0x06;
        const char BS = (char)0x08;
        const char NAK = (char)0x15;
        const char SYN = (char)0x16;
        
        #region Constructores
        /// <summary>
        /// Constructor de la clase Trama.
        /// </summary>
        public TramaBalanza(byte[] trama)
        {
            try
            {
                // The caller's array is kept by reference, not copied, so later writes to that
                // array change this frame.
                Trama = trama;
                // A frame that fails the CRC never sets IdFunction or IdSubfunction, which keep
                // their default char, and is classed Error.
                if (IsCRCValido())
                {
                    IdFunction = (char)this.Trama[1];
                    IdSubfunction = (char)this.Trama[2];

                    // Nine bytes is eight framing and CRC bytes plus one data byte; only then is
                    // index 3 read as a possible control reply.
                    if (Trama.Length == 9) //Pueden ser respuestas tipo ACK, NAK, BS, SYN o datos de 1 carácter
                    {
                        switch ((char)this.Trama[3])
                        {
                            case BS:
                                RespuestaBalanza = TipoTrama.FunctionNotAccepted;
                                break;

                            case NAK:
                                RespuestaBalanza = TipoTrama.Error;
                                break;

                            case SYN:
                                RespuestaBalanza = TipoTrama.Busy;
                                break;

                            default:
                                RespuestaBalanza = TipoTrama.Ok;
                                break;     
                        }
                    }
                    else
                    {
                        RespuestaBalanza = TipoTrama.Ok;
                    }
                }
                else
                {
                    RespuestaBalanza = TipoTrama.Error;
                }
            }
            catch
            {
                // Any exception while classifying is swallowed and reported as Error instead of
                // propagating.
                RespuestaBalanza = TipoTrama.Error;
            }
        }
        /// <summary>
        /// Constructor de la clase Trama.
        /// </summary>
        public TramaBalanza(char funcion, char subfuncion, string datos)
        {
            try
            {
                // Normalization runs first, so both the CRC and the bytes sent cover the replaced
                // characters, not the caller's text.
                string datosNormalizados = NormalizarDatos(datos);

                // Four slots hold STX, function, subfunction and ETX; null data adds none, and
                // data "12" gives a size of 6.
                int sizeTramaSinCRC = 4 + (datosNormalizados == null ? 0 :  datosNormalizados.Length);
                byte[] tramaSinCRC = new byte[sizeTramaSinCRC];
                tramaSinCRC[0] = TramaBalanza.ConvertCharToByte(STX);
                tramaSinCRC[1] = TramaBalanza.ConvertCharToByte(funcion);
                tramaSinCRC[2] = TramaBalanza.ConvertCharToByte(subfuncion);
                // This ETX only bounds the range CalcularCRC sums; the assembly loop puts the CRC
                // in its place and appends a new ETX.
                tramaSinCRC[sizeTramaSinCRC - 1] = TramaBalanza.ConvertCharToByte(ETX);

                for (int i = 0; datosNormalizados != null && i < datosNormalizados.Length; i++)
                {
                    tramaSinCRC[i + 3] = TramaBalanza.ConvertCharToByte(datosNormalizados[i]);
                }
                byte[] crc = CalcularCRC(tramaSinCRC);

                // Indices below sizeTramaSinCRC-1 copy STX, ids and data, the next four take the
                // CRC digits, and the last is ETX; for data "12", bytes 0-4 are copied, 5-8 are
                // CRC and 9 is ETX.
                this.Trama = new byte[sizeTramaSinCRC + crc.Length];
                for (int i = 0; i < sizeTramaSinCRC + crc.Length; i++)
	            {
                    if (i < sizeTramaSinCRC - 1)
                        Trama[i] = tramaSinCRC[i];
                    else if (i >= sizeTramaSinCRC - 1 && i < sizeTramaSinCRC + crc.Length -1)
                        Trama[i] = crc[i + 1 - sizeTramaSinCRC];
                    else
                        Trama[i] = TramaBalanza.ConvertCharToByte(ETX);
                }

                IdFunction = funcion;
                IdSubfunction = subfuncion;
                // An outgoing frame gets RespuestaBalanza by the same one-byte rule, so a request
                // whose single data char is BS, NAK or SYN reports a non-Ok type.
                if (datosNormalizados != null && datosNormalizados.Length == 1) //Pueden ser respuestas tipo ACK, NAK, BS, SYN o datos de 1 carácter
                {
                    switch (datosNormalizados[0])
                    {
                        case BS:
                            RespuestaBalanza = TipoTrama.FunctionNotAccepted;
                            break;

                        case NAK:
                            RespuestaBalanza = TipoTrama.Error;
                            break;

                        case SYN:
                            RespuestaBalanza = TipoTrama.Busy;
                            break;

                        default:
                            RespuestaBalanza = TipoTrama.Ok;
                            break;
                    }
                }
                else
                {
                    RespuestaBalanza = TipoTrama.Ok;
                }
            }
            catch
            {
                // If anything throws before Trama is assigned, Trama stays null, which
                // COMPort.Write treats as nothing to send.
                RespuestaBalanza = TipoTrama.Error;
            }
        }

        /// <summary>
        /// Maps 'Ñ' and char 241 to '~' and 'ç' to 'Ç', passing every other char through, so "Año"
        /// becomes "A~o"; null stays null so the frame gets no data bytes.
        /// </summary>
        private string NormalizarDatos(string datos)
        {
            if (datos == null)
                return null;

            StringBuilder datosNormalizados = new StringBuilder();
            for (int i = 0; i < datos.Length; i++)
            {
                switch (datos[i])
                {
                    case 'Ñ':
                        datosNormalizados.Append('~');
                        break;

                    case 'ç':
                        datosNormalizados.Append('Ç');//en mayúsculas
                        break;

                    case (char)241://Código ASCII de la ñ
                        datosNormalizados.Append('~');
                        break;


                    default:
                        datosNormalizados.Append(datos[i]);
                        break;
                }
            }
            return datosNormalizados.ToString();
        }
        #endregion

        #region Propiedades
        /// <summary>
        /// Obtiene la Trama recibida
        /// </summary>
        public byte[] Trama { get; private set; }

        /// <summary>
        /// Tipo de respuesta de la balaza
        /// </summary>
        public TipoTrama RespuestaBalanza { get; private set; }

        /// <summary>
        /// Byte de comienzo de trama
        /// </summary>
        public static byte ByteIncioTrama { get { return TramaBalanza.ConvertCharToByte(STX); } }

        /// <summary>
        /// Byte de fin de trama
        /// </summary>
        public static byte ByteFinTrama { get { return TramaBalanza.ConvertCharToByte(ETX); } }

        /// <summary>
        /// Función solicitada
        /// </summary>
        public char IdFunction { get; set; }
        
        /// <summary>
        /// Subfunción solicitada
        /// </summary>
        public char IdSubfunction { get; private set; }

        #endregion

        #region Métodos públicos
        /// <summary>
        /// Obtiene los datos de la trama sin añadirle caracteres de control
        /// </summary>
        public string GetDatos()
        {
            string datos = "";
            // Only a non-null frame that passes the CRC and has at least eight bytes yields data;
            // anything else returns an empty string.
            if (Trama != null && IsCRCValido() && Trama.Length >= 8)
            {
                // Data length is total minus eight, held from index 3 up to Length-6; an 11-byte
                // frame gives three bytes at 3, 4 and 5.
                byte[] parametros = new byte[Trama.Length - 8];
                for (int i = 3; i < Trama.Length - 5; i++)
                {
                    parametros[i - 3] = Trama[i];
                }
                // A lone BS, NAK or SYN is a control reply rather than data, so it comes back as
                // an empty string and RespuestaBalanza carries its meaning.
                if (parametros.Length == 1) //Pueden ser respuestas tipo ACK, NAK, BS, SYN o datos de 1 carácter
                {
                    switch ((char)parametros[0])
                    {
                        case BS:
                        case NAK:
                        case SYN:
                            datos = "";
                            break;

                        default:
                            datos = Encoding.ASCII.GetString(parametros);
                            break;
                    }
                }
                else
                {
                    // Encoding.ASCII decodes bytes above 0x7F as '?', so a 'Ç' sent through
                    // ConvertCharToByte does not come back as 'Ç'.
                    datos = Encoding.ASCII.GetString(parametros);
                }
            }

            return datos;
        }

        /// <summary>
        /// Verifica que el CRC de la trama es correcto.
        /// </summary>
        public bool IsCRCValido()
        {
            if (Trama == null)
                return false;

            bool resultado = true;

            try
            {
                int sumCRC = 0;
                int indice = 1;// Descartamos el 0x02
                int sizeTrama = Trama.Length;
                // Sums from index 1 up to just before the CRC digits at Length-5; a byte of 0x30
                // or above adds its value minus 0x30, a lower byte adds itself, as in CalcularCRC.
                for (; indice < System.Math.Abs(sizeTrama - 5); indice++)
                {
                    if (Trama[indice] >= 0x30)
                        sumCRC = sumCRC + (Trama[indice] - 0x30);//pasa a decimal
                    else
                        sumCRC = sumCRC + Trama[indice];
                }

                // Length-6 counts the function, subfunction and data bytes, matching n_bytes in
                // CalcularCRC; it is 2 for an eight-byte frame.
                sumCRC = sumCRC + (sizeTrama - 6);

                // Each CRC byte minus 0x30 must equal one hex nibble of the sum, most significant
                // first, so only the low 16 bits of the sum are checked.
                if (Trama[indice] - 0x30 != (sumCRC & 0xF000) >> 0x0C
                    || Trama[indice + 1] - 0x30 != (sumCRC & 0x0F00) >> 0x08
                    || Trama[indice + 2] - 0x30 != (sumCRC & 0x00F0) >> 0x04
                    || Trama[indice + 3] - 0x30 != (sumCRC & 0x000F))
                {
                    resultado = false;
                }
                else
                {
                    resultado = true;
                }
            }
            catch
            {
                // Indexing past the end of a short array lands here and counts as a bad CRC.
                resultado = false;
            }
            return resultado;
        }
        #endregion

        #region Métodos privados
        /// <summary>
        /// Devuelve el CRC de la trama sin CRC
        /// </summary>
        private byte[] CalcularCRC(byte[] tramaSinCRC)
        {
            // For function 'A' (0x41) and subfunction '1' (0x31) with no data, the sum is 17 + 1 =
            // 18, plus n_bytes 2 gives 20 = 0x0014, sent as '0','0','1','4'.
            Char[] CRC = new Char[4];

            int SCRC = 0;
            int n_bytes = 0;

            // Starting at 1 and stopping before the last index skips STX and ETX, so only
            // function, subfunction and data are summed.
            for (int index = 1; index < tramaSinCRC.Length-1; index++)
            {
                if (tramaSinCRC[index] >= 0x30)
                    SCRC += (tramaSinCRC[index] - 0x30);
                else
                    SCRC += tramaSinCRC[index];
                n_bytes++;
            }

            SCRC = SCRC + (n_bytes);

            //Separamos el valor para enviar los caracteres individuales
            CRC[0] = (char)(((SCRC & 0xF000) / 0x1000) + 0x30);
            // Each nibble is offset by 0x30, so nibble values 10 to 15 become the characters just
            // after '9', not 'A' to 'F'.
            CRC[1] = (char)(((SCRC & 0x0F00) / 0x0100) + 0x30);
            CRC[2] = (char)(((SCRC & 0x00F0) / 0x0010) + 0x30);
            CRC[3] = (char)((SCRC & 0x000F) + 0x30);

            // All four chars lie between 0x30 and 0x3F, so ASCII encodes each one as a single
            // byte.
            return Encoding.ASCII.GetBytes(CRC);
        }
        /// <summary>
        /// A char outside Latin-1 has no byte of its own and gets the encoder's replacement byte.
        /// </summary>
        private static byte ConvertCharToByte(char caracter)
        {
            char[] c = new char[1];
            c[0] = caracter;
            // Latin-1, so the Ç that NormalizarDatos writes goes out as its own byte, not '?'
            byte[] b = Encoding.GetEncoding(28591).GetBytes(c);
            // Latin-1 gives exactly one byte per char, so the first byte is the whole result.
            return b[0];
        }
        #endregion
    }
}
