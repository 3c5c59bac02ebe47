# SMTP handler for the mail tests: python3 -m aiosmtpd -n -l 127.0.0.1:PORT -c mailsink.Handler FOLDER
# Refuses recipients at refused.example.com; writes each message it takes into FOLDER as
# message.txt (subject, then the text body) and each attachment under its own file name, and adds a
# line "recipients|subject|attachment names" for it to received.txt.
import email, email.policy, os

class Handler:
    def __init__(self, folder):
        self.folder = folder

    @classmethod
    def from_cli(cls, parser, folder):
        return cls(folder)

    async def handle_RCPT(self, server, session, envelope, address, rcpt_options):
        if address.endswith('@refused.example.com'):
            return '550 5.1.1 <%s>: Recipient address rejected' % address
        envelope.rcpt_tos.append(address)
        return '250 OK'

    async def handle_DATA(self, server, session, envelope):
        msg = email.message_from_bytes(envelope.content, policy=email.policy.default)
        with open(os.path.join(self.folder, 'message.txt'), 'w') as f:
            f.write(msg['Subject'] + '\n' + msg.get_body(('plain',)).get_content())
        names = []
        for part in msg.iter_attachments():
            names.append(part.get_filename())
            with open(os.path.join(self.folder, part.get_filename()), 'wb') as f:
                f.write(part.get_content())
        with open(os.path.join(self.folder, 'received.txt'), 'a') as f:
            f.write('%s|%s|%s\n' % (','.join(envelope.rcpt_tos), msg['Subject'], ','.join(names)))
        return '250 Message accepted'

# With a user: python3 mailsink.py FOLDER PORT USER PASSWORD serves 127.0.0.1:PORT offering only
# AUTH PLAIN, which succeeds for that user with that password.
if __name__ == '__main__':
    import sys, threading
    from aiosmtpd.controller import Controller
    from aiosmtpd.smtp import AuthResult
    folder, port, user, password = sys.argv[1:5]
    def check(server, session, envelope, mechanism, data):
        return AuthResult(success=(data.login, data.password) == (user.encode(), password.encode()))
    Controller(Handler(folder), hostname='127.0.0.1', port=int(port), authenticator=check, auth_require_tls=False,
               auth_exclude_mechanism=['LOGIN']).start()
    threading.Event().wait()
