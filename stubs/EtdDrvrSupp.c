/*
 * STAND-IN for EtdDrvrSupp.dll, the I/O port and physical memory driver, which this machine lacks.
 * gcc builds it into a shared library under that name beside the program. Only the entry points the
 * program calls. It keeps a 64 KiB port space, and a page of memory for each physical address that
 * is mapped, kept for the rest of the run, so reads give back what was last written (0 at first).
 * Each write prints one line to standard error naming the port or physical address and the value.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define PAGE_SIZE 4096
#define MAX_MAPPINGS 64

static uint8_t ports[65536];
static struct { uint64_t physical; uint8_t *memory; } mappings[MAX_MAPPINGS];
static int mapping_count;

int EtdDriverInitialize(void) { return 1; }

void EtdDriverCleanup(void) {}

uint8_t InPortB(int port) { return ports[port & 0xFFFF]; }

int OutPortB(int port, uint8_t data)
{
    ports[port & 0xFFFF] = data;
    fprintf(stderr, "EtdDrvrSupp: port 0x%X <- 0x%02X\n", port & 0xFFFF, data);
    return 1;
}

int MGSupportMapMemory(uint64_t physical, uint32_t length, uint64_t *mapped, int64_t error, uint64_t error_size)
{
    int i = 0;
    while (i < mapping_count && mappings[i].physical != physical)
        i++;
    if (length > PAGE_SIZE || (i == mapping_count && i == MAX_MAPPINGS))
        return 0;
    if (i == mapping_count) {
        mappings[i].physical = physical;
        mappings[i].memory = calloc(1, PAGE_SIZE);
        mapping_count++;
    }
    *mapped = (uint64_t)(uintptr_t)mappings[i].memory;
    return 1;
}

int MGSupportUnmapMemory(uint64_t mapped, uint32_t length, int64_t error, uint64_t error_size) { return 1; }

uint64_t EtdDrvrReadMemory(uint64_t address, uint32_t length)
{
    uint64_t value = 0;
    memcpy(&value, (void *)(uintptr_t)address, length > 8 ? 8 : length);
    return value;
}

int EtdDrvrWriteMemory(uint64_t address, uint64_t data, uint32_t length)
{
    int i;
    memcpy((void *)(uintptr_t)address, &data, length > 8 ? 8 : length);
    for (i = 0; i < mapping_count; i++) {
        uint64_t base = (uint64_t)(uintptr_t)mappings[i].memory;
        if (address >= base && address < base + PAGE_SIZE)
            fprintf(stderr, "EtdDrvrSupp: memory 0x%llX <- 0x%llX\n",
                    (unsigned long long)(mappings[i].physical + address - base), (unsigned long long)data);
    }
    return 1;
}
