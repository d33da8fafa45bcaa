# make test: builds the stand-in, the program and the tests, and runs the tests under Xvfb.
# make run: builds and starts the program on the stand-in.
STUB = stubs/lib/libwinstub.so
EXE = src/bin/Debug/net48/HIDTestApplication.exe
RUNNER = $(HOME)/.nuget/packages/xunit.runner.console/2.9.3/tools/net452/xunit.console.exe
# hid.dll, setupapi.dll and user32.dll load as lib*.so from stubs/lib; Mono maps kernel32.dll into the process
MONO = env LD_LIBRARY_PATH=$(CURDIR)/stubs/lib LD_PRELOAD=$(CURDIR)/$(STUB) mono

.PHONY: test run

$(STUB): stubs/winstub.c
	mkdir -p stubs/lib
	gcc -shared -fPIC -O2 -Wall -o $@ $<
	for l in hid setupapi user32; do ln -sf libwinstub.so stubs/lib/lib$$l.so; done

test: $(STUB)
	dotnet build tests -nologo -v q
	xvfb-run -a $(MONO) $(RUNNER) tests/bin/Debug/net48/HIDTestApplication.Tests.dll

run: $(STUB)
	dotnet build src -nologo -v q
	$(MONO) $(EXE)
