/*
 * Exercises the HeapAllocAPI and HeapString helpers through three private routines. Test only runs
 * Test3, so Test1 and Test2 run only if Test is edited to call them.
 */
using System;

namespace DalleZo.Utility
{
    public class HeapAllocTest
    {
        public static void Test()
        {
            Test3();
        }

        unsafe static private void Test1()
        {
            // Allocates 200-byte blocks from a heap created with the arguments 1024 and 10240
            // until HeapAlloc returns null, counting the successful allocations in alloc, then
            // destroys the heap.
            IntPtr heap = HeapAllocAPI.HeapCreate(0, 1024, 1024 * 10);
            int alloc = 0;
            while (true)
            {
                void* ptr = HeapAllocAPI.HeapAlloc(heap, 0, 200);
                if (ptr == null)
                    break;
                alloc++;
            }
            HeapAllocAPI.HeapDestroy(heap);
        }

        unsafe static private void Test2()
        {
            IntPtr heap = HeapAllocAPI.HeapCreate(0, 1024, 1024 * 10);
            string str = "ABCDEFGH";
            var bytes = System.Text.Encoding.ASCII.GetBytes(str);
            // Copies the eight ASCII bytes of "ABCDEFGH" into an unmanaged block of exactly that
            // length and back into bytes2, so str2 reads back the same text.
            byte* p = (byte*)HeapAllocAPI.HeapAlloc(heap, 0, (uint)bytes.Length);
            byte* dest = p;
            foreach (byte b in bytes)
            {
                // copy from a to heap
                *dest++ = b;
            }
            var bytes2 = new byte[bytes.Length];
            dest = p;
            for (int i = 0; i < bytes.Length; i++)
                // copy from heap to a
                bytes2[i] = *dest++;
            string str2 = System.Text.Encoding.ASCII.GetString(bytes2);
        }

        static private void Test3()
        {
            // Builds 100 HeapString objects from the numbers 0 to 99, then sets each one's Content
            // to null.
            var hstrs = new HeapString[100];
            for (int i = 0; i < 100; i++)
                hstrs[i] = new HeapString(i.ToString());
            for (int i = 0; i < 100; i++)
            {
            }
            for (int i = 0; i < 100; i++)
                hstrs[i].Content = null;
        }
    }
}
