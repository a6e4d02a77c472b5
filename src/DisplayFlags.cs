/*
 * Decodes a 32-character string of '0' and '1' characters, one per bit of a scale status word,
 * into named boolean properties. Both constructors normalize the input to MAX_FLAGS characters,
 * store it and then call RefreshProperties, which reads each property from its bit through
 * GetBitValue. The properties are decoded once: their setters change only the property, never the
 * stored string, and AreEquals compares stored strings only. Bits 5, 7 and 9 are active when clear
 * rather than set.
 */
using System;

namespace VALTARA
{
    /// <summary>
    /// Clase para codificar el estado actual de la balanza representado por cada uno de los bits del tipo de datos Dword
    /// </summary>
    public class DisplayFlags
    {
        #region Constants
        /// <summary>
        /// Número máximo de flags, en este caso 32, que corresponde al número de bits del tipo de datos Dword
        /// </summary>
        const int MAX_FLAGS = 32;
        #endregion

        #region Variables
        /// <summary>
        /// Cadena binaria de flags, el número máximo de caracteres se fija a la constante MAX_FLAGS = 32
        /// </summary>
        private string binaryString = "";
        #endregion

        #region Constructors
        public DisplayFlags()
        {
            // With all bits zero, every flag reads false except IsModoServicio,
            // IsBalanzaMetrologicamenteOperativa and IsPrecioPorKg, which are true because they
            // are decoded from cleared bits.
            binaryString = HelperString.FillTextWithCharacter("", "0", MAX_FLAGS);
            RefreshProperties();
        }

        public DisplayFlags(string binaryString)
        {
            // A null input is treated as an empty string, which gives the same flags as the
            // default constructor.
            string flags = binaryString == null ? "" : binaryString;

            //Añade '0' a la izquierda de la cadena hasta rellenar 32
            this.binaryString = HelperString.FillTextWithCharacter(flags, "0", MAX_FLAGS);
            // Must follow the assignment, since RefreshProperties reads the stored string.
            RefreshProperties();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Indica que hay peso cero
        /// </summary>
        public bool HayPesoCero
        {
            get;
            set;
        }

        /// <summary>
        /// Indica que el peso es estable
        /// </summary>
        public bool HayPesoEstable
        {
            get;
            set;
        }

        /// <summary>
        /// Indica que hay tara
        /// </summary>
        public bool HayTara
        {
            get;
            set;
        }

        /// <summary>
        /// Indica que es tara programada manualmente
        /// </summary>
        public bool IsTaraNumerica
        {
            get;
            set;
        }

        /// <summary>
        /// Indica que se ha tarado al peso actual  
        /// </summary>
        public bool IsTaraFija
        {
            get;
            set;
        }

        /// <summary>
        /// Para indicar modo servicio
        /// </summary>
        public bool IsModoServicio
        {
            get;
            set;
        }

        /// <summary>
        /// Indica que está activado el modo de alta resolución
        /// </summary>
        public bool IsModoAltaResolucion
        {
            get;
            set;
        }

        /// <summary>
        /// Indica que la balanza es metrológicamente operativa
        /// </summary>
        public bool IsBalanzaMetrologicamenteOperativa
        {
            get;
            set;
        }

        /// <summary>
        /// Indica que hay una solicitud de activar el modo de alta resolución
        /// </summary>
        public bool HaySolicitudActivarAltaResolucion
        {
            get;
            set;
        }

        /// <summary>
        /// Indica el tipo de precio programado  PPK = 1, PPU=0
        /// </summary>
        public bool IsPrecioPorKg
        {
            get;
            set;
        }

        /// <summary>
        /// Indica si es un producto no pesado
        /// </summary>
        public bool IsProductoNoPesado
        {
            get;
            set;
        }

        /// <summary>
        /// Para indicar descripción de artículo asignada
        /// </summary>
        public bool HayDescripcionAsignada
        {
            get;
            set;
        }

        /// <summary>
        /// Para indicar precio de artículo programado
        /// </summary>
        public bool HayPrecioProgramado
        {
            get;
            set;
        }

        /// <summary>
        /// Para indicar error en venta (GT superado o similar)
        /// </summary>
        public bool ErrorGranTotalGenerico
        {
            get;
            set;
        }

        /// <summary>
        /// Indica fallo en test de tensión mínima al emular balanza (peso de emulación a cero o error de comunicaciones).
        /// </summary>
        public bool IsTensionDebajoMinimo
        {
            get;
            set;
        }

        /// <summary>
        /// Indica si hay algun texto en la segunda línea del display superior
        /// </summary>
        public bool HayTextoSegundaLineaDisplay
        {
            get;
            set;
        }

        /// <summary>
        /// Modo screen
        /// </summary>
        public bool IsModoScreen
        {
            get;
            set;
        }

        /// <summary>
        /// Indica si hay algún mensaje de texto continuo enviado por el programa 
        /// </summary>
        public bool HayTextoContinuoProgramado
        {
            get;
            set;
        }

        /// <summary>
        /// Modo Ajuste activado 
        /// </summary>
        public bool IsModoAjuste
        {
            get;
            set;
        }

        /// <summary>
        /// Si está activado indica que se ha realizado un Cero de Arranque Inicial tras encenderse la balanza
        /// </summary>
        public bool IsCeroArranqueInicialRealizado
        {
            get;
            set;
        }

        /// <summary>
        /// Si está activado indica que hay una acción en progreso (si hay algún mensaje de espera en el display ) 
        /// Ej: GT lleno, cálculo de peso cero, cálculo de tara o cálculo de ajuste
        /// </summary>
        public bool HayAccionEnProgreso
        {
            get;
            set;
        }

        /// <summary>
        /// Si está activado dinámicamente indica q la última acción inválida es la última acción enviada. Ej: Ajuste, Cero o Tara
        /// </summary>
        public bool IsUltimaAccionErroneaDinamica
        {
            get;
            set;
        }

        /// <summary>
        /// Si está activado indica q la última acción inválida se ha producido en un estado estático (en la llamada): Ej: Cuando efectúo un ajuste superior al 19% 
        /// </summary>
        public bool IsUltimaAccionErroneaEstatica
        {
            get;
            set;
        }

        /// <summary>
        /// Si está activado es porque la última acción de cero de arranque se ha efectuado incorrectamente
        /// </summary>
        public bool IsUltimoCeroArranque
        {
            get;
            set;
        }

        /// <summary>
        /// Para indicar modo menú instalación, es responsabilidad del programa asignarlo a true.
        /// </summary>
        public bool IsModoMenuInstalacion
        {
            get;
            set;
        }

        /// <summary>
        /// Para indicar modo venta, es responsabilidad del programa asignarlo a true.
        /// </summary>
        public bool IsModoVenta
        {
            get;
            set;
        }

        /// <summary>
        /// Para indicar si hay algún error por procesar
        /// </summary>
        public bool HayErrorAConsultar
        {
            get;
            set;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Maps bits 0 to 26 to the properties; bits 27 to 31 are not read. It is called only from
        /// the constructors, so later property assignments stay as set and are never re-derived
        /// from the string.
        /// </summary>
        private void RefreshProperties()
        {
            this.HayPesoCero = GetBitValue(0);
            this.HayPesoEstable = GetBitValue(1);
            this.HayTara = GetBitValue(2);
            this.IsTaraNumerica = GetBitValue(3);
            this.IsTaraFija = GetBitValue(4);
            // Inverted: a cleared bit 5 means service mode, and a set bit 5 means not.
            this.IsModoServicio = !GetBitValue(5);
            this.IsModoAltaResolucion = GetBitValue(6);
            // Inverted: the scale counts as operative when bit 7 is clear.
            this.IsBalanzaMetrologicamenteOperativa = !GetBitValue(7);
            this.HaySolicitudActivarAltaResolucion = GetBitValue(8);
            // Inverted: price per kilogram when bit 9 is clear, per unit when it is set.
            this.IsPrecioPorKg = !GetBitValue(9);
            this.IsProductoNoPesado = GetBitValue(10);
            this.HayDescripcionAsignada = GetBitValue(11);
            this.HayPrecioProgramado = GetBitValue(12);
            this.ErrorGranTotalGenerico = GetBitValue(13);
            this.IsTensionDebajoMinimo = GetBitValue(14);
            this.HayTextoSegundaLineaDisplay = GetBitValue(15);
            this.IsModoScreen = GetBitValue(16);
            this.HayTextoContinuoProgramado = GetBitValue(17);
            this.IsModoAjuste = GetBitValue(18);
            this.IsCeroArranqueInicialRealizado = GetBitValue(19);
            this.HayAccionEnProgreso = GetBitValue(20);
            this.IsUltimaAccionErroneaDinamica = GetBitValue(21);
            this.IsUltimaAccionErroneaEstatica = GetBitValue(22);
            this.IsUltimoCeroArranque = GetBitValue(23);
            this.IsModoMenuInstalacion = GetBitValue(24);
            this.IsModoVenta = GetBitValue(25);
            // Example: with only character index 5 set to '1', the string encodes bit 26, so
            // HayErrorAConsultar is true and every other flag keeps its all-zero value.
            this.HayErrorAConsultar = GetBitValue(26);
        }
        
        /// <summary>
        /// Bits are numbered from the right: bit 0 is character index 31 and bit 31 is character
        /// index 0. Example: a string ending in ...0101 gives bit 0 true, bit 1 false and bit 2
        /// true.
        /// </summary>
        private bool GetBitValue(int numeroBit)
        {
            bool bitValue = false;
            //El flag último de la cadena es el estado del bit cero, el primero es el 31
            //la posición = 31 - numeroBit
            int posicion = MAX_FLAGS - 1 - numeroBit;

            // Positions outside the string's length read as false instead of throwing.
            if (posicion >= 0 && posicion < this.binaryString.Length)
            {
                // Only the character '1' counts as set; '0' or any other character reads as false.
                bitValue = this.binaryString[posicion] == '1';
            }

            return bitValue;
        }

        /// <summary>
        /// Compares the stored strings ordinally, so two instances built from the same text are
        /// equal. A null argument returns false, and property values changed through setters are
        /// not considered.
        /// </summary>
        public bool AreEquals(DisplayFlags displayFlags)
        {
            bool areEquals = false;

            if(displayFlags != null)
            {
                areEquals = displayFlags.binaryString.Equals(this.binaryString);
            }

            return areEquals;
        }
        #endregion
    }
}
