using System.Runtime.InteropServices; //для Marshal

namespace RtdLib_CLR{
    //управляемый клиент RTD
    public class RtdClientCLR : System.IDisposable
    {
        //инкапсулируемый объект
        private unsafe RtdClientFacet* myClientFacet;

        //деинициализация инкапсулируемого объекта
        private unsafe void destructClientFacet()
        {
            // These are the same steps as the disposing branch of Dispose. The null check and the
            // reset to null make repeated calls do nothing.
            if (myClientFacet != null)
            {
                RtdClientFacet* tmpPointer = myClientFacet;
                RtdNative.dbg_deinit(tmpPointer);
                RtdNative.operatorDelete(tmpPointer);
                myClientFacet = null;
            }
        }


        //---------- RtdClientCLR - начало - ----------
        //Создает соединение с rtdServer
        //и ожидает как максимум timeout миллисекунд
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool Connect(uint toutMs)
        {
            // toutMs bounds the wait in milliseconds; the result reports whether the connection
            // was made.
            return RtdNative.connect(myClientFacet, toutMs);
        }


        //---------- RtdClientCLR - начало - ----------
        //Является истинной тогда и только тогда,
        //когда приложение сейчас присоединено к RTD серверу.
        //---------- RtdClientCLR - конец - ----------
        public unsafe bool IsConnected
        {
            // The getter's result is marshalled as a one-byte bool, like every bool result in this
            // class.
            [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
            get
            {
                return RtdNative.isConnected(myClientFacet);
            }
        }


        //---------- RtdClientCLR - начало - ----------
        //Возвращает версию клиента RTD.
        //---------- RtdClientCLR - конец - ----------
        public unsafe int GetClientVersion()
        {
            return RtdNative.getClientVersion(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Возвращает верхнюю часть версии RTD сервера.
        //---------- RtdClientCLR - конец - ----------
        public unsafe int GetServerVersionHigh()
        {
            return RtdNative.getServerVersionHigh(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Возвращает нижнюю часть версии RTD сервера.
        //---------- RtdClientCLR - конец - ----------
        public unsafe int GetServerVersionLow()
        {
            return RtdNative.getServerVersionLow(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Возвращает true, если версии на стороне RTD сервера и клиента совпадают.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool CheckVersion()
        {
            return RtdNative.checkVersion(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Функция возвращает истину, если есть данные для чтения и ложь в противном случае.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool CanRecv()
        {
            return RtdNative.canRecv(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Возвращает описатель объекта синхронизации.
        //Может быть полезен для получения сигнализации ожидания сообщений
        //средствами WaitForMultipleObjects.
        //---------- RtdClientCLR - конец - ----------
        public unsafe System.IntPtr GetReadyToRecvWaitableHandle()
        {
            // The native handle is wrapped in a raw IntPtr; nothing here closes it or ties its
            // lifetime to this object.
            return new System.IntPtr(RtdNative.getReadyToRecvWaitableHandle(myClientFacet));
        }


        //---------- RtdClientCLR - начало - ----------
        //Ждет готовности данных для чтения не более toutMs миллисекунд.
        //Возвращаемое значение: true - если данные готовы.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool WaitReadyToRecv(uint toutMs)
        {
            // Unlike CanRecv, this waits up to toutMs milliseconds. The result says whether data
            // became ready within that time.
            return RtdNative.waitReadyToRecv(myClientFacet, toutMs);
        }


        //---------- RtdClientCLR - начало - ----------
        //Возвращает идентификатор текущего сообщения.
        //---------- RtdClientCLR - конец - ----------
        public unsafe ushort PeekRecvMsgID()
        {
            // The Is... methods below all classify this same current message; Skip moves past it.
            return RtdNative.peekRecvMsgID(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Пропускает текущее сообщение
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool Skip()
        {
            return RtdNative.skip(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Является истинным в том и только в том случае, 
        //когда текущее сообщение является запросом на явное отключение клиента
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsDisconnectRq()
        {
            return RtdNative.isDisconnectRq(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Является истинным в том и только в том случае, 
        //когда текущее сообщение является запросом на проверку соединения
        //при помощи посылки сообщения heartBeat.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsHeartbeatRq()
        {
            return RtdNative.isHeartbeatRq(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Посылает сообщение heartBeat для проверки соединения.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool SendHeartbeat(uint heartbeatID)
        {
            return RtdNative.sendHeartbeat(myClientFacet, heartbeatID);
        }


        //---------- RtdClientCLR - начало - ----------
        //Посылает запрос обновления значения, связанного с описателем подписки subsHandle.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool SendRefreshOneRq(uint subsHandle)
        {
            // subsHandle selects one subscription; SendRefreshAllRq covers all of them instead.
            return RtdNative.sendRefreshOneRq(myClientFacet, subsHandle);
        }


        //---------- RtdClientCLR - начало - ----------
        //Посылает запрос обновления всех значений.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool SendRefreshAllRq()
        {
            return RtdNative.sendRefreshAllRq(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Посылает запрос отключения отдельной подписки.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool SendUnsubscribeRq(uint subsHandle)
        {
            // subsHandle selects one subscription; SendUnsubscribeAllRq drops all of them.
            return RtdNative.sendUnsubscribeRq(myClientFacet, subsHandle);
        }


        //---------- RtdClientCLR - начало - ----------
        //Посылает запрос отключения всех подписок.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool SendUnsubscribeAllRq()
        {
            return RtdNative.sendUnsubscribeAllRq(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Является истинной тогда и только тогда, 
        //когда текущее сообщение является пришедшим значением.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsValue()
        {
            return RtdNative.isValue(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Является истинной тогда и только тогда,
        //когда текущее сообщение является состоянием.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsStatus()
        {
            return RtdNative.isStatus(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Является истинной тогда и только тогда,
        //когда текущее сообщение является ошибкой.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsError()
        {
            return RtdNative.isError(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Является истинной тогда и только тогда,
        //когда текущее сообщение является запросом подписки.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsSubscribeRq()
        {
            return RtdNative.isSubscribeRq(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Является истинной тогда и только тогда,
        //когда текущее сообщение является запросом обновления значения.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsRefreshRq()
        {
            return RtdNative.isRefreshRq(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Является истинной тогда и только тогда,
        //когда текущее сообщение является запросом отключения подписки.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsUnsubscribeRq()
        {
            return RtdNative.isUnsubscribeRq(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Является истинной тогда и только тогда,
        //когда текущее сообщение является запросом на отключение всех подписок.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsUnsubscribeAllRq()
        {
            return RtdNative.isUnsubscribeAllRq(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Принимает пришедший запрос на отключение всех подписок.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool RecvUnsubscribeAllRq()
        {
            return RtdNative.recvUnsubscribeAllRq(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Включает или выключает извещения сервера о списках топиков,
        //значений и клиентов (снимки и обновления).
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool SendMonitorRq([MarshalAs(UnmanagedType.U1)] bool topicListSnapshot, [MarshalAs(UnmanagedType.U1)] bool topicListUpdates, [MarshalAs(UnmanagedType.U1)] bool valueListSnapshot, [MarshalAs(UnmanagedType.U1)] bool valueListUpdates, [MarshalAs(UnmanagedType.U1)] bool clientListSnapshot, [MarshalAs(UnmanagedType.U1)] bool clientListUpdates)
        {
            // All six flags are plain bools passed in the declared order, so swapping two
            // arguments compiles but requests different lists. Each list (topics, values, clients)
            // has a snapshot flag and an updates flag.
            return RtdNative.sendMonitorRq(myClientFacet, topicListSnapshot, topicListUpdates, valueListSnapshot, valueListUpdates, clientListSnapshot, clientListUpdates);
        }


        //---------- RtdClientCLR - начало - ----------
        //Сбрасывает запрос мониторинга.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool ClearMonitorRq()
        {
            return RtdNative.clearMonitorRq(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Является истинной тогда и только тогда, 
        //когда текущее сообщение -
        //ответ на запрос мониторинга RTD сервера.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsMonitorRp()
        {
            return RtdNative.isMonitorRp(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Является истинной тогда и только тогда, 
        //когда текущее сообщение является
        //сообщением о вставке топика.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsTopicInsert()
        {
            return RtdNative.isTopicInsert(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Является истинной тогда и только тогда,
        //когда текущее сообщение является
        //сообщением об удалении топика.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsTopicRemove()
        {
            return RtdNative.isTopicRemove(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Является истинной тогда и только тогда,
        //когда текущее сообщение является
        //значением топика.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsTopicValue()
        {
            return RtdNative.isTopicValue(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Является истинной тогда и только тогда, 
        //когда текущее сообщение является
        //сообщением о присоединении клиента к серверу RTD.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsClientConnect()
        {
            return RtdNative.isClientConnect(myClientFacet);
        }


        //---------- RtdClientCLR - начало - ----------
        //Является истинной тогда и только тогда, 
        //когда текущее сообщение является
        //сообщением об отключении клиента от сервера RTD.
        //---------- RtdClientCLR - конец - ----------
        [return: System.Runtime.InteropServices.MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsClientDisconnect()
        {
            return RtdNative.isClientDisconnect(myClientFacet);
        }

        //вспомогательный метод для перекодировки строки
        //из CLR в STL
        private unsafe void MarshalString(string s, std.basic_string* os)
        {
            // This converts with the system ANSI code page and measures the length by hand, in
            // bytes, without the terminating zero.
            sbyte* chP, chP1;
            System.IntPtr tmpNtPtr = Marshal.StringToHGlobalAnsi(s);
            chP = (sbyte*)tmpNtPtr.ToPointer();
            chP1 = chP;
            // The guard is needed because the do-while steps forward once before testing. For an
            // empty string the first byte is zero, so the loop is skipped and the length stays 0.
            if ((*chP) != 0)
            {
                do
                {
                    chP1 = chP1 + 1;
                } while ((*chP1) != 0);
            }

            // For example, "abc" becomes the bytes a, b, c, 0; chP1 stops on the zero after three
            // steps, so length is 3. In a multibyte code page length counts bytes, not characters.
            int length = (int)(chP1 - chP);

            RtdNative.assign(os, chP, (uint)length);
            // The ANSI buffer is freed here, so assign must copy the bytes into os rather than
            // keep chP.
            Marshal.FreeHGlobal(new System.IntPtr((void*)chP));
        }
        /// <summary>
        /// Only the disposing path releases the facet; with disposing false nothing is freed here.
        /// </summary>
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                //Если Releasing = true, то функция вызвана destructor'ом:
                //если клиент вызвал destructor, то поочередно необходимо удалить как 
                //управляемые, так и неуправляемые ресурсы
                if (myClientFacet != null)
                {
                    //метод удаления объекта делает следующее:
                    //1. Вызывает деструктор - "протаскивает" инкапсулируемому объекту
                    // вызов своего деструктора.
                    //2. Освобождает память под экапсулируемый объект, вызывая метод
                    //    Operator delete.
                    RtdClientFacet* tmpPointer = myClientFacet;
                    // dbg_deinit must run before operatorDelete frees the memory it acts on. The
                    // field is cleared afterwards, so a second Dispose does nothing.
                    RtdNative.dbg_deinit(tmpPointer);
                    RtdNative.operatorDelete(tmpPointer);
                    myClientFacet = null;
                }
            }
        }


        public void Dispose()
        {
            // SuppressFinalize comes after the release. A second Dispose finds a null facet and
            // does nothing. After Dispose every method passes a null facet to native code, so the
            // client must not be used again.
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }



}
