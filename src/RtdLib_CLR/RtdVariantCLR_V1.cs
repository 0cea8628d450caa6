using System.Runtime.InteropServices; //для Marshal
using System.Runtime.ExceptionServices; //для HandleProcessCorruptedStateExceptions

namespace RtdLib_CLR
{

    public partial class RtdVariantCLR_V1 : System.IDisposable
    {
        //инкапсулируемый объект
        //при создании объекта на стороне CS .NET мы всегда
        //создаем в C++ инкапсулируемый объект

        private unsafe SfVariant* myInnerVariant;

        //деинициализация инкапсулируемого объекта
        private unsafe void destructInnerVariant()
        {
            // The null check and the reset to null below mean a repeated call does nothing the
            // second time.
            if (myInnerVariant != null)
            {
                SfVariant* tmpPointer = myInnerVariant;
                // The destructor runs first and the memory is freed second. Swapping them would
                // run the destructor on memory that has already been released.
                RtdNative.destroyVariant(tmpPointer);
                RtdNative.operatorDelete(tmpPointer);
                myInnerVariant = null;
            }

        }

        //деинициализация инкапсулируемого объекта
        private unsafe void finalizeInnerVariant()
        {
            // These are the same steps as destructInnerVariant; this is the path Dispose(false)
            // takes.
            if (myInnerVariant != null)
            {
                SfVariant* tmpPointer = myInnerVariant;
                RtdNative.destroyVariant(tmpPointer);
                RtdNative.operatorDelete(tmpPointer);
                myInnerVariant = null;
            }

        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //типизированные конструкторы.
        //Каждый конструктор делает следующее:
        //1. выделяет память под инкапсулируемый объект
        //2. конструирует инкапсулируемый объект конструктором по умолчанию.
        //3. устанавливает содержимое объекта в значение value
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe RtdVariantCLR_V1(System.DateTime value)
        {
            // initInnerVariant must run first, because every setter writes through myInnerVariant.
            initInnerVariant();
            SetTime(value);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //типизированные конструкторы.
        //Каждый конструктор делает следующее:
        //1. выделяет память под инкапсулируемый объект
        //2. конструирует инкапсулируемый объект конструктором по умолчанию.
        //3. устанавливает содержимое объекта в значение value
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe RtdVariantCLR_V1(string value)
        {
            initInnerVariant();
            char* chP;   //указатель для преобразования строки
            // StringToHGlobalUni makes an unmanaged UTF-16 copy with a terminating zero. It is
            // freed right after setWString, so the variant must not keep this pointer.
            chP = (char*)Marshal.StringToHGlobalUni(value).ToPointer();
            RtdNative.setWString(myInnerVariant, chP);
            Marshal.FreeHGlobal((System.IntPtr)chP);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //типизированные конструкторы.
        //Каждый конструктор делает следующее:
        //1. выделяет память под инкапсулируемый объект
        //2. конструирует инкапсулируемый объект конструктором по умолчанию.
        //3. устанавливает содержимое объекта в значение value
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe RtdVariantCLR_V1([System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)] bool value)
        {
            initInnerVariant();
            SetBool(value);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //типизированные конструкторы.
        //Каждый конструктор делает следующее:
        //1. выделяет память под инкапсулируемый объект
        //2. конструирует инкапсулируемый объект конструктором по умолчанию.
        //3. устанавливает содержимое объекта в значение value
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe RtdVariantCLR_V1(double value)
        {
            initInnerVariant();
            SetDouble(value);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //типизированные конструкторы.
        //Каждый конструктор делает следующее:
        //1. выделяет память под инкапсулируемый объект
        //2. конструирует инкапсулируемый объект конструктором по умолчанию.
        //3. устанавливает содержимое объекта в значение value
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe RtdVariantCLR_V1(long value)
        {
            initInnerVariant();
            SetLong(value);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //типизированные конструкторы.
        //Каждый конструктор делает следующее:
        //1. выделяет память под инкапсулируемый объект
        //2. конструирует инкапсулируемый объект конструктором по умолчанию.
        //3. устанавливает содержимое объекта в значение value
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe RtdVariantCLR_V1(int value)
        {
            initInnerVariant();
            SetInteger(value);
        }



        //---------- RtdVariantCLR_V1 - начало - ----------
        //типизированные конструкторы.
        //Каждый конструктор делает следующее:
        //1. выделяет память под инкапсулируемый объект
        //2. конструирует инкапсулируемый объект конструктором по умолчанию.
        //3. устанавливает содержимое объекта в значение rtdVariant
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe RtdVariantCLR_V1(SfVariant* rtdVariant)
        {
            // The contents of rtdVariant are assigned into this object's own native variant. The
            // pointer itself is not stored, so the caller keeps ownership of it.
            initInnerVariant();
            SetSfVariant(rtdVariant);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //конструкторы копирования.
        //Делают следующее :
        //1. Выделяют память под инкапсулируемый объект
        //2. Присваивают инкапсулируемому объекту содержимое объекта other.
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe RtdVariantCLR_V1(RtdVariantCLR_V1 other)
        {
            // other must not be null and must not be disposed, because its inner pointer is handed
            // straight to native code.
            initInnerVariant();

            //для копирования используется оператор присваивания
            SetRtdVariantCLR_V1(other);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //конструктор по умолчанию.
        //1. выделяет память под инкапсулируемый объект
        //2. конструирует инкапсулируемый объект конструктором по умолчанию.
        //3. очищает содержимое объекта
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe RtdVariantCLR_V1()
        {
            initInnerVariant();

            // Clear runs right after construction, so this constructor starts with cleared
            // contents instead of whatever the native default leaves.
            Clear();
        }



        //---------- RtdVariantCLR_V1 - начало - ----------
        //Очистить объект.
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe void Clear()
        {
            RtdNative.clear(myInnerVariant);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //Установить значение переменной типа SfVariant.
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe void SetSfVariant(SfVariant* rtdVariant)
        {
            RtdNative.assignVariant(myInnerVariant, rtdVariant);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //Установить значение переменной типа RtdVariantCLR_V1.
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe void SetRtdVariantCLR_V1(RtdVariantCLR_V1 other)
        {
            // set1 takes the destination first and the source second, as GetRtdVariant also shows.
            RtdNative.set1(myInnerVariant, other.myInnerVariant);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //Установить целочисленное значение.
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe void SetInteger(int value)
        {
            RtdNative.setInteger(myInnerVariant, value);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //Установить целочисленное значение.
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe void SetLong(long value)
        {
            RtdNative.setLong(myInnerVariant, value);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //Установить вещественное значение.
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe void SetDouble(double value)
        {
            RtdNative.setDouble(myInnerVariant, value);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //Установить логическое значение.
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe void SetBool([MarshalAs(UnmanagedType.U1)] bool value)
        {
            // MarshalAs U1 passes the flag as a one-byte value to match the native bool.
            RtdNative.setBool(myInnerVariant, value);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //Установить строковое значение.
        //Для работы строковых методов подразумевается кодировка ANSI
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe void SetAString(string value)
        {
            sbyte* chP;

            //указатель для преобразования строки
            chP = (sbyte*)Marshal.StringToHGlobalAnsi(value).ToPointer();
            // StringToHGlobalAnsi converts with the system ANSI code page, and characters it
            // cannot represent are replaced. The buffer is freed on the next line, so the variant
            // must not keep chP.
            RtdNative.setAString(myInnerVariant, chP);
            Marshal.FreeHGlobal((System.IntPtr)chP);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //Установить строковое значение.
        //Для работы строковых методов подразумевается кодировка Unicode.
        //.NET работает исключительно в кодировке Unicode.
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe void SetWString(string value)
        {
            //указатель для преобразования строки
            char* chP;
            // This buffer lives only until the next line, so setWString has to take its own copy
            // of the text.
            chP = (char*)Marshal.StringToHGlobalUni(value).ToPointer();
            RtdNative.setWString(myInnerVariant, chP);
            Marshal.FreeHGlobal((System.IntPtr)chP);
        }




        //---------- RtdVariantCLR_V1 - начало - ----------
        //Возвращает истину, если содержимое Undefined
        //(как будто объект пустой)
        //---------- RtdVariantCLR_V1 - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsUndefined()
        {
            // Like the other Is... checks below, the result comes back as a one-byte bool.
            return RtdNative.isUndefined(myInnerVariant);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //Возвращает истину, если contained является целым
        //---------- RtdVariantCLR_V1 - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsInteger()
        {
            return RtdNative.isInteger(myInnerVariant);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //Возвращает истину, если contained является целым long.
        //---------- RtdVariantCLR_V1 - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsLong()
        {
            return RtdNative.isLong(myInnerVariant);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //Возвращает истину, если contained является вещественным
        //---------- RtdVariantCLR_V1 - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsDouble()
        {
            return RtdNative.isDouble(myInnerVariant);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //Возвращает истину, если contained является логическим
        //---------- RtdVariantCLR_V1 - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsBool()
        {
            return RtdNative.isBool(myInnerVariant);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //Возвращает истину, если contained является строкой ANSI
        //---------- RtdVariantCLR_V1 - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsAString()
        {
            return RtdNative.isAString(myInnerVariant);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //Возвращает истину, если contained является строкой Unicode
        //---------- RtdVariantCLR_V1 - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsWString()
        {
            return RtdNative.isWString(myInnerVariant);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //Возвращает истину, если contained является датой
        //---------- RtdVariantCLR_V1 - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsDate()
        {
            return RtdNative.isDate(myInnerVariant);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //Возвращает истину, если contained является временем
        //---------- RtdVariantCLR_V1 - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsTime()
        {
            return RtdNative.isTime(myInnerVariant);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //метод получения содержимого во встроенный тип SfVariant.
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe void GetRtdVariant(SfVariant* rtdVariant)
        {
            //выполняем оператор присваивания
            RtdNative.set1(rtdVariant, myInnerVariant);
        }



        //---------- RtdVariantCLR_V1 - начало - ----------
        //Извлечь целочисленное значение.
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe int AsInteger()
        {
            // The As... getters return whatever the native conversion gives. Nothing here checks
            // the stored type first, so call the matching Is... method beforehand when the type
            // matters.
            return RtdNative.asInteger(myInnerVariant);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //Извлечь целочисленное long значение.
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe long AsLong()
        {
            return RtdNative.asLong(myInnerVariant);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //Извлечь вещественное значение.
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe double AsDouble()
        {
            return RtdNative.asDouble(myInnerVariant);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //Извлечь логическое значение.
        //---------- RtdVariantCLR_V1 - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool AsBool()
        {
            return RtdNative.asBool(myInnerVariant);
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //Извлечь строковое значение.
        //---------- RtdVariantCLR_V1 - конец - ----------
        public unsafe string AsString()
        {
            // ANSI text is checked before Unicode text. Any other contents, including undefined,
            // yield null rather than an exception. new string(sbyte*) decodes with the system ANSI
            // code page, and both branches copy the native text into a new managed string.
            if (RtdNative.isAString(myInnerVariant))
                return new string(RtdNative.awAString(myInnerVariant));
            else if (RtdNative.isWString(myInnerVariant))
                return new string(RtdNative.awWString(myInnerVariant));
            else
                return null;
        }





        //---------- RtdVariantCLR_V1 - начало - ----------
        //инициализация инкапсулируемого объекта
        //---------- RtdVariantCLR_V1 - конец - ----------
        private unsafe void initInnerVariant()
        {
            //инициализация выполняется по конструктору по умолчанию
            SfVariant* memory = (SfVariant*)RtdNative.operatorNew(16u);
            // The block allocated above is 16 bytes, and constructVariant builds the object inside
            // it in place, so the native SfVariant must fit in 16 bytes.
            bool constructed = false;
            SfVariant* created;
            try
            {
                // If operatorNew returned null, construction is skipped and constructed is still
                // set. myInnerVariant then ends up null and no exception is raised here.
                created = memory != null ? RtdNative.constructVariant(memory) : null;
                // constructed is set only after constructVariant returns. The finally therefore
                // frees the raw block only when construction threw; the exception still propagates
                // and myInnerVariant is left unchanged.
                constructed = true;
            }
            finally
            {
                if (!constructed)
                    RtdNative.operatorDelete(memory);
            }
            // The field is assigned only after construction succeeded, so it never points at an
            // unconstructed block.
            myInnerVariant = created;
        }


        //---------- RtdVariantCLR_V1 - начало - ----------
        //деинициализация инкапсулируемого объекта
        //---------- RtdVariantCLR_V1 - конец - ----------
        private unsafe void deinitInnerVariant()
        {
            // These are the same release steps as in Dispose(true); a second call finds null and
            // does nothing.
            if (myInnerVariant != null)
            {
                //метод удаления объекта делает следующее:
                //1. Вызывает деструктор - "протаскивает" инкапсулируемому объекту
                // вызов своего деструктора.
                //2. Освобождает память под экапсулируемый объект, вызывая метод
                //    Operator delete.
                SfVariant* tmpPointer = myInnerVariant;
                RtdNative.destroyVariant(tmpPointer);
                RtdNative.operatorDelete(tmpPointer);
                myInnerVariant = null;
            }
        }




        //---------- System.Object, IDisposable - начало - ----------
        [HandleProcessCorruptedStateExceptions]
        //Функция вызывается как при детерминированном так и при целевом 
        //вызове destructor'а
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches release the native variant the same way. The pointer is set to null
            // after release, so a later Dispose or finalization does nothing.
            if (disposing)
            {
                //Если Releasing = true, то функция вызвана destructor'ом:
                //если клиент вызвал destructor, то поочередно необходимо удалить как 
                //управляемые, так и неуправляемые ресурсы
                if (myInnerVariant != null)
                {
                    //метод удаления объекта делает следующее:
                    //1. Вызывает деструктор - "протаскивает" инкапсулируемому объекту
                    // вызов своего деструктора.
                    //2. Освобождает память под экапсулируемый объект, вызывая метод
                    //    Operator delete.
                    SfVariant* tmpPointer = myInnerVariant;
                    // Destroy first, then free; the order cannot be swapped.
                    RtdNative.destroyVariant(tmpPointer);
                    RtdNative.operatorDelete(tmpPointer);
                    myInnerVariant = null;
                }
            }
            else
            {
                //Если Releasing = false, значит функция вызвана в самом конце 
                //сборщики мусора для освобождения ресурсов.
                finalizeInnerVariant();
            }
        }


        public void Dispose()
        {
            // The release happens before SuppressFinalize, and a repeated Dispose finds a null
            // pointer and does nothing. After Dispose every method passes a null pointer to native
            // code, so the object must not be used again.
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        //---------- System.Object, IDisposable - конец - ----------

    }
}
