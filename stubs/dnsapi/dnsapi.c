/*
 * Stand-in for Windows' dnsapi.dll on Mono: DnsQuery_W makes a real query through the system
 * resolver (res_query, /etc/resolv.conf) and returns the answer records as a linked list laid out
 * like the DnsResultData struct that DnsAPI.cs reads (the record header, then the MX data), which
 * DnsRecordListFree frees. Mono passes the name as UTF-8; names in the records are UTF-8 too.
 * Built as libdnsapi.so and mapped to "dnsapi.dll" by VALRELIO.Runtime.Messaging.dll.config.
 */
#include <arpa/nameser.h>
#include <netdb.h>
#include <resolv.h>
#include <stdlib.h>
#include <string.h>

typedef struct DnsRecord {
    struct DnsRecord *pNext;
    char *pName;
    short wType;
    short wDataLength;
    int flags;
    int dwTtl;
    int dwReserved;
    char *pNameExchange;
    short wPreference;
    short Pad;
} DnsRecord;

#define DNS_ERROR_RCODE_SERVER_FAILURE 9002
#define DNS_ERROR_RCODE_NAME_ERROR 9003
#define DNS_INFO_NO_RECORDS 9501
#define ERROR_TIMEOUT 1460

int DnsQuery_W(const char *name, int type, int options, void *servers, DnsRecord **results, void *reserved)
{
    unsigned char answer[NS_PACKETSZ * 16];
    char expanded[NS_MAXDNAME];
    ns_msg msg;
    ns_rr rr;
    DnsRecord *first = NULL, **next = &first;
    int length, i;

    (void)options; (void)servers; (void)reserved;
    *results = NULL;
    length = res_query(name, ns_c_in, type, answer, sizeof answer);
    if (length < 0) {
        switch (h_errno) {
        case HOST_NOT_FOUND: return DNS_ERROR_RCODE_NAME_ERROR;
        case NO_DATA: return DNS_INFO_NO_RECORDS;
        case TRY_AGAIN: return ERROR_TIMEOUT;
        default: return DNS_ERROR_RCODE_SERVER_FAILURE;
        }
    }
    if (ns_initparse(answer, length, &msg) < 0) {
        return DNS_ERROR_RCODE_SERVER_FAILURE;
    }
    for (i = 0; i < ns_msg_count(msg, ns_s_an); i++) {
        DnsRecord *record;
        if (ns_parserr(&msg, ns_s_an, i, &rr) < 0) {
            break;
        }
        record = calloc(1, sizeof *record);
        record->pName = strdup(ns_rr_name(rr));
        record->wType = (short)ns_rr_type(rr);
        record->wDataLength = (short)ns_rr_rdlen(rr);
        record->dwTtl = (int)ns_rr_ttl(rr);
        if (ns_rr_type(rr) == ns_t_mx && ns_rr_rdlen(rr) > 2) {
            record->wPreference = (short)ns_get16(ns_rr_rdata(rr));
            if (dn_expand(ns_msg_base(msg), ns_msg_end(msg), ns_rr_rdata(rr) + 2, expanded, sizeof expanded) >= 0) {
                record->pNameExchange = strdup(expanded);
            }
        }
        *next = record;
        next = &record->pNext;
    }
    *results = first;
    return 0;
}

void DnsRecordListFree(DnsRecord *records, int freeType)
{
    (void)freeType;
    while (records != NULL) {
        DnsRecord *next = records->pNext;
        free(records->pName);
        free(records->pNameExchange);
        free(records);
        records = next;
    }
}
