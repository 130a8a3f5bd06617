/*
 * Bit flags that select which invoice fields recognition covers. Each member is a distinct power
 * of two, so members combine with bitwise OR, and All sets all nine bits, which is 511.
 */
using System;

namespace obletec.DocumentRecognition.Enums.InvoiceRecognition
{
    [Flags]
    public enum RecognitionModules
    {
        None = 0,
        InvoiceNumber = 1,
        InvoiceDate = 2,
        InvoiceTotal = 4,
        DueDate = 8,
        VATId = 16,
        IBAN = 32,
        SWIFT = 64,
        VAT = 128,
        InvoiceLineItemTable = 256,
        All = InvoiceNumber
                | InvoiceDate
                | InvoiceTotal
                | DueDate
                | VATId
                | IBAN
                | SWIFT
                | VAT
                | InvoiceLineItemTable
    }
}
